/*
 * Builds mtc's Autofac container for a test and also serves as an IOutput that collects every
 * written line. The constructor builds settings from /datadir and /instance startup switches and
 * registers the six commands with their services. It then adds itself and a ConsoleOutput to the
 * static Output.Outs list and points the static ApplicationLog at the logs folder. Dispose removes
 * both outputs, clears the log path and disposes the container. That state is static, so every
 * live host in the process shares it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autofac;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Mtc;
using Oblatix.CyveTor.Mtc.Commands;
using Oblatix.CyveTor.Mtc.Commands.Backup;
using Oblatix.CyveTor.Mtc.Commands.Export;
using Oblatix.CyveTor.Mtc.Commands.Help;
using Oblatix.CyveTor.Mtc.Commands.Restart;
using Oblatix.CyveTor.Mtc.Commands.Restore;
using Oblatix.CyveTor.Mtc.Commands.SetPassword;
using Oblatix.CyveTor.Mtc.Outputs;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Reporting.ActivityReport;
using Shared.Storage.SQLite.Windows.DatabaseBackup;
using Shared.Storage.SQLite.Windows.DatabaseEncryption;

namespace CyveTor.Tests.Mtc
{
    /// <summary>
    /// mtc's container as Program and MtcModule build it (MtcModule's type scan cannot run under
    /// Mono, which has no WPF), with a data folder of the test's own and Output captured; Output
    /// also goes to the console through mtc's own ConsoleOutput, as in mtc's console mode.
    /// </summary>
    public sealed class MtcHost : IOutput, IDisposable
    {
        /// <summary>
        /// CommandFactory gets only these types, so Run can resolve only these six command names.
        /// </summary>
        private static readonly Type[] CommandTypes =
        {
            typeof(BackupCommand), typeof(ExportCommand), typeof(HelpCommand), typeof(RestoreCommand),
            typeof(SetPasswordCommand), typeof(WaitCommand)
        };

        private readonly IContainer _container;
        private readonly ConsoleOutput _consoleOutput = new ConsoleOutput();

        public MtcHost(string dataDir, string instanceName = "CyveTor")
        {
            // The switches have the same form as mtc's command line, so the data folder, settings
            // files and logs folder all follow from dataDir.
            ApplicationSettings = new ApplicationSettings(new StartupArguments(new[] { "/datadir:" + dataDir, "/instance:" + instanceName }, null),
                new CyveTorSettings(), SettingsFileRepositoryFactory.Create);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(ApplicationSettings);
            builder.RegisterInstance(new GlobalAppSettings());
            builder.RegisterInstance(new SynchronizationContext());
            builder.RegisterModule(new CommonOModule());
            builder.RegisterInstance(new CommandExecutionContext(CancellationToken.None));

            CommandTypes.Each(t => builder.RegisterType(t));
            // CommandFactory receives the container's Resolve delegate, so commands are built with
            // their registered dependencies. SingleInstance gives one factory per host.
            builder.Register(c => new CommandFactory(CommandTypes, c.Resolve<IComponentContext>().Resolve)).SingleInstance();
            builder.RegisterType<SQLiteDocumentDatabaseConnectionStringProvider>().SingleInstance();
            builder.RegisterType<SQLiteActivityReportDatabaseProvider>().SingleInstance();
            builder.RegisterType<SQLiteDatabaseBackupService>().As<IDatabaseBackupService>().SingleInstance();
            builder.RegisterType<SQLiteDatabaseEncryptionService>().As<IDatabaseEncryptionService>().SingleInstance();
            builder.RegisterType<Oblatix.CyveTor.Tracker.Backup.BackupService>().SingleInstance();
            builder.RegisterModule<MessagingModule>();
            _container = builder.Build();

            // Commands write through the static Output, so this host must be added to Output.Outs
            // to capture Lines.
            Output.Outs.Add(this);
            Output.Outs.Add(_consoleOutput);
            ApplicationLog.FilePath = Path.Combine(ApplicationSettings.LogsFolder, "Mtc.log");
        }

        public ApplicationSettings ApplicationSettings { get; }

        public List<string> Lines { get; } = new List<string>();

        public string Text
        {
            get { return string.Join("\n", Lines); }
        }

        /// <summary>
        /// Runs the command as mtc does for "mtc name args".
        /// </summary>
        public CommandResult Run(string name, params string[] args)
        {
            // Clearing first means Lines and Text hold only the output of this run.
            Lines.Clear();
            return _container.Resolve<CommandFactory>().Create(name).Execute(args);
        }

        public void WriteLine(string format, params object[] args)
        {
            // Without args the text is used as is, so braces in a plain message are not parsed.
            // For example, "backup {1}.db" stays unchanged. With args, string.Format fills the
            // placeholders.
            Lines.Add(args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>
        /// Buffering and console mode have no effect here: every WriteLine goes straight into
        /// Lines.
        /// </summary>
        public void StartBuffer()
        {
        }

        public void FlushBuffer()
        {
        }

        public void SetConsoleMode(bool consoleMode)
        {
        }

        /// <summary>
        /// Removes exactly the two outputs this host added and clears the static log path, then
        /// disposes the container and everything it built.
        /// </summary>
        public void Dispose()
        {
            Output.Outs.Remove(this);
            Output.Outs.Remove(_consoleOutput);
            ApplicationLog.FilePath = null;
            _container.Dispose();
        }
    }
}
