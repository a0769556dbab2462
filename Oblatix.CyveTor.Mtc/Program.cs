/*
 * Runs one named command from the command line, with "help" as the default. Output goes to a WPF
 * window when /ui is given, otherwise to the console, and always to the application log. The
 * Autofac container is built first and settings sources are added; then MtcModule and the
 * cancellation context are added with Update. In window mode the command runs on a task while Main
 * ends in the window's message loop; in console mode it runs inline, with Ctrl+C tied to the same
 * token. A finished command may name a process to start afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.AppSettings;
using Oblatix.CyveTor.Mtc.Commands;
using Oblatix.CyveTor.Mtc.Outputs;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Ioc;
using Oblatix.CyveTor.Shared.Ioc.Autofac;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Mtc
{
    public class Program
    {
        /// <summary>
        /// Null in console mode, and every window-specific step checks for that.
        /// </summary>
        private static OutputWindow _outputWindow;
        private static ApplicationSettings _applicationSettings;
        private static GlobalAppSettings _globalAppSettings;

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Set before any window exists, so the instance registered in ConfigureContainer
                // is this dispatcher context.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

                // Hooked early so the SQLite storage plugin assembly can be found when types that
                // need it are loaded.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                var mtcStartupArguments = new MtcStartupArguments(args);

                // Must run before ConfigureContainer, because it sets _applicationSettings and
                // _globalAppSettings, which the container registers as instances.
                InitializeOutput(mtcStartupArguments);

                try
                {
                    CommandResult commandResult = null;

                    Output.WriteLine();

                    var container = ConfigureContainer();
                    // Runs after the first build because LegacySettingsSource needs IPw from the
                    // container.
                    InitializeSettings(container);

                    var cancellationTokenSource = new CancellationTokenSource();

                    // MtcModule refers to SQLite.Windows types, so loading it can raise
                    // AssemblyResolve, which reads the settings snapshot. The settings sources are
                    // therefore already in place before this stage.
                    var builder = new ContainerBuilder();
                    builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());
                    builder.RegisterInstance(new CommandExecutionContext(cancellationTokenSource.Token));
                    builder.Update(container);

                    string commandName = mtcStartupArguments.Command ?? "help";
                    var commandFactory = container.Resolve<CommandFactory>();
                    var command = commandFactory.Create(commandName);

                    if (_outputWindow != null && command != null)
                    {
                        _outputWindow.SetTitle(commandFactory.GetCommandName(command.GetType()));
                    }

                    if (command == null)
                    {
                        Output.WriteLine("'{0}' is not a valid command.", mtcStartupArguments.Command);

                        _outputWindow?.AllowClose(null);
                    }
                    else if (_outputWindow != null)
                    {
                        if (command.CanCancel)
                            _outputWindow.SetCancellationAction(() => cancellationTokenSource.Cancel());

                        // The message loop only starts at the end of Main, so the command runs on
                        // a task while this thread goes on to start that loop.
                        Task.Factory
                            .StartNew(() => commandResult = command.Execute(mtcStartupArguments.CommandArgs), cancellationTokenSource.Token)
                            .ContinueWith(t =>
                            {
                                // A faulted task still offers the Close button: IsCanceled is
                                // false and commandResult stays null.
                                if (t.Exception != null)
                                {
                                    Output.WriteLine(t.Exception.ToString());
                                }

                                // This is true when cancellation comes before the delegate starts,
                                // or when an OperationCanceledException carrying this token
                                // escapes the command.
                                if (t.IsCanceled)
                                {
                                    _outputWindow.Close(() => Output.WriteLine("Cancelled."));
                                }
                                else if (commandResult == null || commandResult.WaitForCloseButton)
                                {
                                    // A null result leaves the window open until the user closes
                                    // it, and StartProcess then gets null and does nothing.
                                    _outputWindow.AllowClose(() => StartProcess(commandResult?.ProcessStartInfo));
                                }
                                else
                                {
                                    _outputWindow.Close(() => StartProcess(commandResult.ProcessStartInfo));
                                }
                            });
                    }
                    else
                    {
                        var cancellationLock = new object();
                        // Read once so the handler can decide what Ctrl+C does. Ctrl+C always
                        // signals the token, but only a cancellable command keeps the process
                        // alive; otherwise the default handling ends the process.
                        bool cancellable = command.CanCancel;

                        ConsoleCancelEventHandler cancelKeyPressHandler = (sender, e) =>
                        {
                            lock (cancellationLock)
                            {
                                cancellationTokenSource.Cancel();
                                e.Cancel = cancellable;
                            }
                        };

                        try
                        {
                            Console.CancelKeyPress += cancelKeyPressHandler;
                            commandResult = command.Execute(mtcStartupArguments.CommandArgs);
                            Output.WriteLine();
                        }
                        catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationTokenSource.Token)
                        {
                            // Only cancellation tied to this run's token is reported here; other
                            // OperationCanceledExceptions reach the outer error handler.
                            Output.WriteLine("Cancelled.");
                        }
                        finally
                        {
                            // Removed even on failure so the handler does not outlive the command.
                            Console.CancelKeyPress -= cancelKeyPressHandler;
                        }

                        if (commandResult?.ProcessStartInfo != null)
                            StartProcess(commandResult.ProcessStartInfo);
                    }
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);

                    // Buffered so the window shows both lines as one text, since each direct write
                    // to it replaces the previous one.
                    Output.StartBuffer();
                    Output.WriteLine("Error executing command: {0}", ex.Message);
                    Output.WriteLine("See log for more details: {0}", ApplicationLog.FilePath);
                    Output.FlushBuffer();
                    _outputWindow?.AllowClose(null);
                }
            }
            catch (Exception ex)
            {
                // Catches failures in argument parsing and in output or settings setup. Only the
                // outputs already added to Output.Outs print the text, and with none added it is
                // lost.
                Output.WriteLine(ex.ToString());
                _outputWindow?.AllowClose(null);
            }

            // Blocks until the application shuts down, which by default happens when this window
            // closes.
            if (_outputWindow != null)
                new Application().Run(_outputWindow);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Any assembly whose name contains this text is served from the plugin package.
                // Other names return null, so the normal load failure follows.
                if (args.Name.Contains("Shared.Storage.SQLite.Windows"))
                    return ResolveStorageSqlitePlugin();

                return null;
            }
            catch (Exception e)
            {
                // After writing the error, returning null lets the runtime report its own load
                // failure.
                Output.WriteLine($"Error resolving assembly '{args.Name}' from {args.RequestingAssembly?.FullName}': {e}");
                return null;
            }
        }

        private static Assembly ResolveStorageSqlitePlugin()
        {
            // Depends on InitializeSettings having added its sources, since the temp directory
            // comes from this snapshot.
            var rootSettings = _globalAppSettings.GetSnapshot();
            var packagesDir = Path.Combine(Paths.ApplicationDir, "Plugins", "Packages");
            var libFileName = "Shared.Storage.SQLite.Windows.dll";

            var sourceFile = new FileInfo(Path.Combine(packagesDir, $"CyveTor.Storage.SQLite.Windows\\Lib\\{libFileName}"));
            var targetFile = new FileInfo(Path.Combine(rootSettings.TempDir(), libFileName));

            if (!sourceFile.Exists)
                throw new FileNotFoundException(sourceFile.FullName);

            // The copy is compared by size and last-write time, so a changed package replaces the
            // temp copy while an unchanged one is reused.
            if (!targetFile.Exists || targetFile.Length != sourceFile.Length || targetFile.LastWriteTime != sourceFile.LastWriteTime)
            {
                var targetPath = targetFile.FullName;
                sourceFile.CopyTo(targetPath, overwrite: true);

                if (FileHelper.IsBlocked(targetPath))
                    FileHelper.Unblock(targetPath);
            }
            return Assembly.LoadFile(targetFile.FullName);
        }

        private static void StartProcess(ProcessStartInfo start)
        {
            if (start == null)
                return;

            // Failures to start are only logged, so a follow-up process never turns a finished
            // command into an error.
            try
            {
                ApplicationLog.WriteInfo("Starting {0} {1}", start.FileName, start.Arguments);
                Process.Start(start);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        private static void InitializeOutput(MtcStartupArguments args)
        {
            if (args.Ui)
            {
                _outputWindow = new OutputWindow();
                _outputWindow.Show();
                // The window is added first, so it gets each line before the log output does.
                Output.Outs.Add(_outputWindow);
            }
            else
            {
                Output.Outs.Add(new ConsoleOutput());
            }

            // Settings and the log path are set up after the visible output exists, so failures
            // here still reach the window or console.
            var cyveTorSettings = CyveTorSettings.Load();
            string startupArgsOverrideFilePath = cyveTorSettings.StartupArguments?.Value;
            SystemInfo.Current = new WindowsSystemInfo(args.AllArguments, startupArgsOverrideFilePath, null, null);
            _applicationSettings = new ApplicationSettings(new StartupArguments(args.AllArguments, startupArgsOverrideFilePath),
                cyveTorSettings,
                SettingsFileRepositoryFactory.Create);

            _globalAppSettings = new GlobalAppSettings();
            ApplicationLog.FilePath = Path.Combine(_applicationSettings.LogsFolder, "Mtc.log");
            // Added only after ApplicationLog.FilePath is set to Mtc.log in the logs folder.
            Output.Outs.Add(new ApplicationLogOutput());
            ApplicationLog.WriteStartupInfo();
        }

        private static void InitializeSettings(IContainer container)
        {
            // Sources are added in this order: the legacy settings, the file in the application
            // directory, then the file in the local settings folder.
            var jsonSource = new LegacySettingsSource(_applicationSettings, container.Resolve<IPw>());
            _globalAppSettings.AddSource(jsonSource);

            var rootSource = new FileSettingsSource(Path.Combine(Paths.ApplicationDir, "CyveTorTrackerSettings.json"));
            _globalAppSettings.AddSource(rootSource);

            var localSource = new FileSettingsSource(Path.Combine(_applicationSettings.LocalSettingsFolder, "CyveTorTrackerSettings.json"));
            _globalAppSettings.AddSource(localSource);
        }

        private static IContainer ConfigureContainer()
        {
            var builder = new ContainerBuilder();

            builder.Register(c => new AutofacServiceLocator(c.Resolve<IComponentContext>()))
                .As<IServiceLocator>()
                .InstancePerLifetimeScope();

            builder.RegisterInstance(_applicationSettings);
            builder.RegisterInstance(_globalAppSettings);
            builder.Register(c => _globalAppSettings.GetSnapshot())
                .SingleInstance();
            builder.RegisterInstance(SynchronizationContext.Current);
            builder.RegisterModule(new CommonOModule());

            // The container registers itself through a closure. The variable is assigned after
            // Build and read only when IContainer is resolved, so it resolves to this container.
            IContainer container = null;
            builder.Register(c => container);
            container = builder.Build();

            return container;
        }
    }
}
