using Oblatix.CyveTor.Common;

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// What the running program was started with and where, set once at start.
    /// </summary>
    public abstract class SystemInfo
    {
        public static SystemInfo Current { get; set; }

        public StartupArguments StartupArguments { get; protected set; }

        public string ApplicationDir { get; protected set; }

        public string MachineName { get; protected set; }
    }
}
