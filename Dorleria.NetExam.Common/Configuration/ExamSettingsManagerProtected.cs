/*
 * Caches the available exam settings: the first read builds the list from ExamSettingsProvider,
 * and later reads return that same list.
 */
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Common.Services.ExamSettingsProvider;

namespace Dorleria.NetExam.Common
{
    public static class ExamSettingsManagerProtected
    {
        private static List<ExamSettings> s_settings;

        public static List<ExamSettings> AvailableSettings =>
            s_settings ??= new ExamSettingsProvider().AvailableSettings.ToList();
    }
}
