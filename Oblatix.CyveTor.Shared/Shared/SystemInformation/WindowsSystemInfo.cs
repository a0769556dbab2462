using System;
using Oblatix.CyveTor.Common;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    public class WindowsSystemInfo : SystemInfo
    {
        /// <summary>
        /// A null application folder or machine name falls back to the running program's.
        /// </summary>
        public WindowsSystemInfo(string[] args, string startupArgumentsOverrideFilePath, string applicationDir, string machineName)
        {
            StartupArguments = new StartupArguments(args, startupArgumentsOverrideFilePath);
            ApplicationDir = applicationDir ?? Paths.ApplicationDir;
            MachineName = machineName ?? Environment.MachineName;
        }
    }
}
