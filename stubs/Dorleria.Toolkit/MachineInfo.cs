// Stand-in for the maker's Dorleria.Toolkit (not public): MachineInfo (WMI in the original), the identifier of this PC.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dorleria.Toolkit.WMI
{
    public static class MachineInfo
    {
        public static string GetPCUniqueID()
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.ProcessorCount))).Replace("-", "");
        }
    }
}
