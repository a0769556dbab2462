using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Common.Export.Messaging
{
    /// <summary>
    /// Asks the tracker to write the activities of the timeline with the schema to a file; the
    /// dates are in Date's int form and both null for all activities.
    /// </summary>
    public class ExportActivityRequest
    {
        public ExportActivityRequest(string timelineSchema, string fileName, int? fromDate, int? toDate,
            ExportFileDelimiter fileDelimiter, bool orderAscending, bool showOvernightInactivity)
        {
            TimelineSchema = timelineSchema;
            FileName = fileName;
            FromDate = fromDate;
            ToDate = toDate;
            FileDelimiter = fileDelimiter;
            OrderAscending = orderAscending;
            ShowOvernightInactivity = showOvernightInactivity;
        }

        public string TimelineSchema { get; }
        public string FileName { get; }
        public int? FromDate { get; }
        public int? ToDate { get; }
        public ExportFileDelimiter FileDelimiter { get; }
        public bool OrderAscending { get; }
        public bool ShowOvernightInactivity { get; }
    }
}
