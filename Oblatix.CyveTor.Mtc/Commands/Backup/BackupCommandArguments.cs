/*
 * Parses the backup command's arguments: the first argument is the backup directory and the rest
 * are options. The first bad option sets Error and stops parsing. After the loop, checks run that
 * span several options: the directory must be present, and some options exclude each other.
 * Callers must check Error before using any other property, because a parse that stops early
 * leaves later values unset.
 */
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Backup
{
    public class BackupCommandArguments
    {
        public string Error { get; private set; }

        public string BackupDirectory { get; private set; }

        public string DatabaseDirectory { get; private set; }

        public string BackupFileName { get; private set; }

        public string BackupName { get; private set; }

        public bool OverwriteOld { get; private set; }

        public int? NoOfBackupsToKeep { get; private set; }

        public BackupCommandArguments(string[] args)
        {
            // With no arguments BackupDirectory stays null, and the check after the loop reports
            // it.
            if (args.Length > 0)
            {
                BackupDirectory = args[0];
            }

            // The first argument is never read as an option, even if it starts with "/". If an
            // option is repeated, the later value replaces the earlier one.
            foreach (var option in args.Skip(1))
            {
                if (option.StartsWith("/d:"))
                {
                    // BackupCommand hands DatabaseDirectory on to the backup; without it the
                    // default database directory is used.
                    DatabaseDirectory = GetArgumentValue(option);
                    if (string.IsNullOrEmpty(DatabaseDirectory))
                    {
                        Error = "Invalid database directory";
                        // Returning here also skips every option after this one and all the checks
                        // after the loop.
                        return;
                    }
                }
                else if (option.StartsWith("/f:"))
                {
                    BackupFileName = GetArgumentValue(option);
                    if (string.IsNullOrEmpty(BackupFileName))
                    {
                        Error = "Invalid backup file name";
                        return;
                    }
                }
                else if (option.StartsWith("/n:"))
                {
                    BackupName = GetArgumentValue(option);
                    if (string.IsNullOrEmpty(BackupName))
                    {
                        Error = "Invalid backup name";
                        return;
                    }
                }
                else if (option == "/o")
                {
                    OverwriteOld = true;
                }
                else if (option.StartsWith("/k:"))
                {
                    var value = GetArgumentValue(option);
                    // "/k:3" stores 3, while "/k:0", "/k:-2", "/k:abc" and a bare "/k:" all fail,
                    // so a stored value is always positive.
                    if (!int.TryParse(value, out var noOfBackups) || noOfBackups <= 0)
                    {
                        Error = "Invalid number of backups";
                        return;
                    }

                    NoOfBackupsToKeep = noOfBackups;
                }
                else
                {
                    Error = "Invalid command argument: " + option;
                    return;
                }
            }

            if (BackupDirectory == null)
            {
                Error = "Backup directory not set";
                return;
            }

            if (BackupName != null && BackupFileName != null)
            {
                Error = "Backup name and file name cannot be both set";
                return;
            }

            // A null NoOfBackupsToKeep compares as false. Since /k only stores positive values,
            // this fails whenever both /o and /k were given.
            if (OverwriteOld && NoOfBackupsToKeep > 0)
            {
                Error = "Overwrite old and number of backups to keep cannot be both set";
                return;
            }
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, or null if there is no colon or the
        /// value is blank. For example, "/d:C:\data " yields "C:\data" because only the first colon
        /// splits.
        /// </summary>
        private static string GetArgumentValue(string arg)
        {
            var index = arg.IndexOf(':');
            if (index != -1)
            {
                var value = arg.Substring(index + 1);
                if (value.Trim() != "")
                {
                    return value.Trim();
                }
            }

            return null;
        }
    }
}
