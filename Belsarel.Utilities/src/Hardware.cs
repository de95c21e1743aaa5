using System;
using System.IO;

namespace Belsarel.Utilities
{
    public static class Hardware
    {
        /// <summary>
        /// A stable ID of this machine: a digest of the system's machine id where there is one
        /// (/etc/machine-id), else of the machine's name and processor count.
        /// </summary>
        public static string getMachineID()
        {
            string source = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim()
                : Environment.MachineName + Environment.ProcessorCount;
            return StringFcns.MD5_hash(source).Substring(0, 16).ToUpperInvariant();
        }
    }
}
