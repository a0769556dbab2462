/*
 * Holds one day's FreshBooks export document from the old database as a three-level tree: the
 * document, its Projects, and each project's Entries. A child points back to its parent through an
 * id property named after that parent: FreshBooksDailyTimeEntryPerProjectDocumentId on a project
 * and FreshBooksDailyTimeEntryPerProjectDocumentProjectId on an entry. Apart from the int ids,
 * every value is nullable or a reference, so any of them may be absent.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// One day's FreshBooks export of one connection, with the projects it booked time to.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public int Id { get; set; }
        public int? Mode { get; set; }
        public string ConnectionId { get; set; }
        public int? StartOfWeek { get; set; }
        public DateTime? DayPeriodStart { get; set; }
        public DateTime? DayPeriodEnd { get; set; }
        public DateTime? ExportDate { get; set; }
        public int? Version { get; set; }
        public Project[] Projects { get; set; }

        public class Project
        {
            public int Id { get; set; }
            public int FreshBooksDailyTimeEntryPerProjectDocumentId { get; set; }
            public string ProjectId { get; set; }
            public string ProjectName { get; set; }
            public decimal? Hours { get; set; }
            public int? TeuxShare { get; set; }
            public decimal? HoursShareTeux { get; set; }
            public ProjectEntry[] Entries { get; set; }
        }

        public class ProjectEntry
        {
            public int Id { get; set; }
            public int FreshBooksDailyTimeEntryPerProjectDocumentProjectId { get; set; }
            public DateTime? DateTimeStart { get; set; }
            public DateTime? DateTimeEnd { get; set; }
            public bool? Description { get; set; }
            public bool? IsOverrideValue { get; set; }
            public bool? Subject { get; set; }
            public bool? StateKeyMatchList { get; set; }
        }
    }
}
