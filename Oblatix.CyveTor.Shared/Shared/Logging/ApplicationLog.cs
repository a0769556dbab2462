using System;
using System.IO;
using System.Reflection;

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// Appends timestamped lines to FilePath, creating its folder; nothing is written while
    /// FilePath is not set.
    /// </summary>
    public static class ApplicationLog
    {
        private static readonly object SyncRoot = new object();

        public static string FilePath { get; set; }

        public static void WriteInfo(string format, params object[] args)
        {
            // Without arguments the text is written as it is, so braces in it need no escaping.
            Write("INFO", args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public static void WriteError(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        /// <summary>
        /// The program and its version; not its arguments, which may hold a password.
        /// </summary>
        public static void WriteStartupInfo()
        {
            var program = Assembly.GetEntryAssembly()?.GetName();
            WriteInfo("Started {0} {1} on {2}", program?.Name, program?.Version, Environment.OSVersion);
        }

        private static void Write(string level, string text)
        {
            var filePath = FilePath;
            if (string.IsNullOrEmpty(filePath))
                return;

            lock (SyncRoot)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.AppendAllText(filePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
            }
        }
    }
}
