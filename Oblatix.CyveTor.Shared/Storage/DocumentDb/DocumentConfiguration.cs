using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Shared.Storage.DocumentDb
{
    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }
    }

    /// <summary>
    /// How documents of one type are stored: their type name, where their id, update time and
    /// timestamp come from, which members stay out of the body, and how the stored metadata is put
    /// back into the document.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        internal DocumentConfiguration()
        {
            NotSerialized = new List<string>();
        }

        internal string DocumentType { get; private set; }
        internal Func<T, object> GetId { get; private set; }
        internal Func<T, string> GetTimestamp { get; private set; }
        internal Func<string, string> ComputeTimestamp { get; private set; }
        internal Func<T, DateTime?> GetUpdatedUtcTime { get; private set; }
        internal Func<T, DocumentMetadata, T> UpdateDocumentMetadata { get; private set; }
        internal List<string> NotSerialized { get; private set; }

        public DocumentConfiguration<T> SetDocumentType(string documentType)
        {
            DocumentType = documentType;
            return this;
        }

        /// <summary>
        /// The store generates no ids: the document carries its own.
        /// </summary>
        public DocumentConfiguration<T> SetId<TId>(Func<T, TId> id, bool isAutomaticallyGenerated)
        {
            GetId = x => id(x);
            return this;
        }

        /// <summary>
        /// A new document's timestamp is computed from the latest one in the store (null when there
        /// is none), unless the document carries one.
        /// </summary>
        public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string> timestamp, Func<string, string> compute)
        {
            GetTimestamp = timestamp;
            ComputeTimestamp = compute;
            return this;
        }

        public DocumentConfiguration<T> DoNotSerialize(Expression<Func<T, object>> member)
        {
            var body = member.Body is UnaryExpression ? ((UnaryExpression)member.Body).Operand : member.Body;
            NotSerialized.Add(((MemberExpression)body).Member.Name);
            return this;
        }

        /// <summary>
        /// The update time is taken from the document; the store generates none.
        /// </summary>
        public DocumentConfiguration<T> SetUpdatedUtcTime(Func<T, DateTime?> updatedUtcTime, bool isAutomaticallyGenerated)
        {
            GetUpdatedUtcTime = updatedUtcTime;
            return this;
        }

        public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> update)
        {
            UpdateDocumentMetadata = update;
            return this;
        }
    }
}
