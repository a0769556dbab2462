/*
 * Adds the migrate command's startup services to a registry in sequence: migration configuration,
 * storage configuration, database initialization, then the migration service itself.
 */
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrateCommandStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddMigrateCommandStartupServices(
            this IStartupServiceRegistry startupServiceRegistry)
        {
            // Each Add returns the registry, so the calls chain and the caller can keep adding.
            return
                startupServiceRegistry
                    .Add<MigrateConfigurationStartupService>()
                    .Add<Shared.Storage.Timelines.StorageConfigurationService>()
                    .Add<Shared.Storage.DatabaseInitialization.DatabaseInitializationService>()
                    .Add<MigrateStartupService>();
        }
    }
}
