/*
 * Autofac module that registers every exported concrete ICommand class of this assembly, one
 * shared CommandFactory over those types, the SQLite storage services and the backup service, and
 * then adds the messaging module. Program finds it with RegisterAssemblyModules and adds it to the
 * already built container with Update.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Mtc.Commands;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Reporting.ActivityReport;
using Shared.Storage.SQLite.Windows.DatabaseBackup;
using Shared.Storage.SQLite.Windows.DatabaseEncryption;

namespace Oblatix.CyveTor.Mtc
{
    public class MtcModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var commandTypes = FindCommandTypes(Assembly.GetExecutingAssembly());
            // Each type is registered as itself, so the factory's resolver can ask for that exact
            // Type.
            commandTypes.Each(t => builder.RegisterType(t));

            // The factory gets the IComponentContext resolved from c as its resolver: c itself
            // ends with this registration's resolve, while that context lives with the container,
            // so each created command gets its dependencies from the container.
            builder.Register(c => new CommandFactory(commandTypes, c.Resolve<IComponentContext>().Resolve))
                .SingleInstance();

            builder.RegisterType<SQLiteDocumentDatabaseConnectionStringProvider>().SingleInstance();
            builder.RegisterType<SQLiteActivityReportDatabaseProvider>().SingleInstance();
            builder.RegisterType<SQLiteDatabaseBackupService>().As<IDatabaseBackupService>().SingleInstance();
            builder.RegisterType<SQLiteDatabaseEncryptionService>().As<IDatabaseEncryptionService>().SingleInstance();

            builder.RegisterType<Tracker.Backup.BackupService>().SingleInstance();
            builder.RegisterModule<MessagingModule>();
        }

        private Type[] FindCommandTypes(Assembly assembly)
        {
            // The check uses GetExportedTypes, so a non-public command class is never found,
            // registered or offered by the factory.
            return assembly.GetExportedTypes()
                .Where(t => t.IsClass && t.IsAbstract == false && t.ImplementsInterface<ICommand>())
                .ToArray();
        }
    }
}
