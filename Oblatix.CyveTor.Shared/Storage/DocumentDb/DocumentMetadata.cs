/*
 * Carries a stored document's id, update time and timestamp, all set once by the constructor; the
 * id is an object, so any id type given to SetId fits.
 */
using System;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// What the store keeps beside a document's body.
    /// </summary>
    public class DocumentMetadata
    {
        public DocumentMetadata(object id, DateTime? updatedUtcTime, string timestamp)
        {
            Id = id;
            UpdatedUtcTime = updatedUtcTime;
            Timestamp = timestamp;
        }

        public object Id { get; private set; }
        public DateTime? UpdatedUtcTime { get; private set; }
        public string Timestamp { get; private set; }
    }
}
