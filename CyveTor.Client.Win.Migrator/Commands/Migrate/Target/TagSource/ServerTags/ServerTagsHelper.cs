using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags
{
    public static class ServerTagsHelper
    {
        /// <summary>
        /// A source deleted on its server is dropped (null). The others get ServerTagSourceSettings
        /// naming their server; a source with no server id belongs to the old database's own one.
        /// </summary>
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, MigrationInfo migrationInfo)
        {
            if (document.DeletedOnServer == true)
                return null;
            document.InstanceSettings = JsonConvert.SerializeObject(new ServerTagSourceSettings(document.ServerId ?? migrationInfo.DatabaseId), JsonSettings.Default);
            return document;
        }
    }
}
