/*
 * Stores documents as JSON rows of the Document table through one shared SQLite connection, each
 * type under the DocumentConfiguration given to Configure. CreateAsync reads the id, update time
 * and timestamp through that configuration, serializes the document with the shared JSON settings
 * minus its excluded members, inserts one row and passes the metadata back through the
 * configuration's callback. Configure must run for a type before CreateAsync is called with it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Json;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Keeps JSON documents in the core database's Document table, each type as configured.
    /// </summary>
    public class DocumentDatabase
    {
        private readonly SqliteConnection _connection;
        private readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        public DocumentDatabase(SqliteConnection connection)
        {
            _connection = connection;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            // Configuring the same type again replaces its earlier configuration.
            _configurations[typeof(T)] = configuration;
        }

        /// <summary>
        /// Stores a new document; an id already stored for its type throws. Returns the document
        /// with the stored metadata put back when the configuration says how.
        /// </summary>
        public Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A type that was never configured throws KeyNotFoundException here.
            var configuration = (DocumentConfiguration<T>)_configurations[typeof(T)];

            var id = Convert.ToString(configuration.GetId(document), CultureInfo.InvariantCulture);
            var updatedUtcTime = configuration.GetUpdatedUtcTime == null ? null : configuration.GetUpdatedUtcTime(document);
            string timestamp = null;
            // Only a configuration with a compute function yields a timestamp; the document's own
            // timestamp wins, otherwise one is computed from the highest timestamp stored for any
            // type.
            if (configuration.ComputeTimestamp != null)
                timestamp = configuration.GetTimestamp(document) ?? configuration.ComputeTimestamp(LatestTimestamp());

            var body = JObject.FromObject(document, JsonSerializer.Create(JsonSettings.Default));
            // Excluded members are removed from the body by their member name; a name not present
            // in the body is ignored.
            configuration.NotSerialized.ForEach(name => body.Remove(name));

            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO Document (DocumentType, Id, Body, UpdatedUtcTime, Timestamp) VALUES (@DocumentType, @Id, @Body, @UpdatedUtcTime, @Timestamp)";
                command.Parameters.AddWithValue("@DocumentType", configuration.DocumentType);
                command.Parameters.AddWithValue("@Id", id);
                command.Parameters.AddWithValue("@Body", body.ToString(Formatting.None));
                // The update time is written as round-trip "o" text; a missing update time or
                // timestamp becomes SQL NULL.
                command.Parameters.AddWithValue("@UpdatedUtcTime", updatedUtcTime.HasValue ? (object)updatedUtcTime.Value.ToString("o", CultureInfo.InvariantCulture) : DBNull.Value);
                command.Parameters.AddWithValue("@Timestamp", (object)timestamp ?? DBNull.Value);
                command.ExecuteNonQuery();
            }

            var metadata = new DocumentMetadata(id, updatedUtcTime, timestamp);
            return Task.FromResult(configuration.UpdateDocumentMetadata == null ? document : configuration.UpdateDocumentMetadata(document, metadata));
        }

        private string LatestTimestamp()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT MAX(Timestamp) FROM Document";
                var value = command.ExecuteScalar();
                // MAX gives DBNull when the table is empty or holds only NULL timestamps, which
                // becomes null here.
                return value is DBNull ? null : (string)value;
            }
        }
    }
}
