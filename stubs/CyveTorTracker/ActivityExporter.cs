// Part of the CyveTor Tracker stand-in (see Program.cs): writes a timeline's activities from
// CyveTorCore.db to a delimited file, as the tracker does for mtc export.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Export.Messaging;
using Oblatix.CyveTor.Shared;
using Shared.Storage.SQLite;
using Shared.Storage.SQLite.DocumentDb;

namespace CyveTorTracker
{
    public class ActivityExporter
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly JsonSerializerSettings DateSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset };

        private readonly SQLiteDocumentDatabaseConnectionStringProvider _database;

        public ActivityExporter(ApplicationSettings applicationSettings)
        {
            _database = new SQLiteDocumentDatabaseConnectionStringProvider(applicationSettings);
        }

        /// <summary>
        /// A header line, then one line an activity: its name (else its group's), start, end and
        /// duration, in start order; only activities starting within the dates when they are given.
        /// </summary>
        public void Export(ExportActivityRequest request, Action<int, int> reportProgress)
        {
            List<string[]> rows;
            using (var connection = SQLiteConnectionFactory.Open(_database.GetDatabasePath(null), _database.Password))
            {
                var timelineId = Read(connection, "SELECT TimelineId FROM Timeline WHERE SchemaName = @value", request.TimelineSchema, r => r.GetInt64(0)).FirstOrDefault();
                if (timelineId == 0)
                    throw new ArgumentException(string.Format("Timeline with schema '{0}' does not exist.", request.TimelineSchema));

                var entities = Read(connection, "SELECT EntityType, EntityId, [Values] FROM Entity WHERE TimelineId = @value", timelineId,
                    r => new { Type = r.GetString(0), Id = r.GetInt64(1), Values = JsonConvert.DeserializeObject<JObject>(r.GetString(2), DateSettings) }).ToArray();
                var groupNames = entities.Where(e => e.Type == "Group").ToDictionary(e => e.Id, e => (string)e.Values["Name"]);

                var activities = entities.Where(e => e.Type == "Activity")
                    .Select(e => new
                    {
                        Name = (string)e.Values["Name"] ?? (e.Values["GroupId"] == null ? "" : groupNames[(long)e.Values["GroupId"]]),
                        Start = (DateTimeOffset)e.Values["TimeInterval"]["Start"],
                        End = (DateTimeOffset)e.Values["TimeInterval"]["End"]
                    })
                    .Where(a => request.FromDate == null || ((int)new Date(a.Start.DateTime) >= request.FromDate && (int)new Date(a.Start.DateTime) <= request.ToDate));

                activities = request.OrderAscending ? activities.OrderBy(a => a.Start) : activities.OrderByDescending(a => a.Start);
                rows = activities.Select(a => new[]
                {
                    a.Name, a.Start.ToString(TimeFormat, CultureInfo.InvariantCulture), a.End.ToString(TimeFormat, CultureInfo.InvariantCulture),
                    (a.End - a.Start).ToString("c", CultureInfo.InvariantCulture)
                }).ToList();
            }

            var delimiter = request.FileDelimiter == ExportFileDelimiter.TabSeparated ? "\t" : ",";
            using (var writer = new StreamWriter(request.FileName))
            {
                writer.WriteLine(string.Join(delimiter, "Name", "Start", "End", "Duration"));
                for (var i = 0; i < rows.Count; i++)
                {
                    writer.WriteLine(string.Join(delimiter, rows[i].Select(v => Escape(v, delimiter))));
                    reportProgress(i + 1, rows.Count);
                }
            }
        }

        private static string Escape(string value, string delimiter)
        {
            return value.Contains(delimiter) || value.Contains("\"") || value.Contains("\n")
                ? "\"" + value.Replace("\"", "\"\"") + "\""
                : value;
        }

        private static IEnumerable<T> Read<T>(SqliteConnection connection, string sql, object value, Func<SqliteDataReader, T> map)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.AddWithValue("@value", value);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return map(reader);
                }
            }
        }
    }
}
