/*
 * Overrides the settings folder with a fixed subfolder path under the machine-wide common
 * application data directory.
 */
using System;
using System.IO;

namespace Dorleria.NetExam.Settings
{
    public class GimsServiceSettings : ServiceSettings
    {
        public override string FullSettingsDir =>
           Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", 
               "NetExam_GIMS", "Сервер");
    }
}
