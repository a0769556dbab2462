using System;
using System.Globalization;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// One tag source instance row. Its Key is the instance's id (a number), ClassName its
    /// provider, DisplayName its name and InstanceSettings its settings' JSON.
    /// </summary>
    public class SourceTagSourceInstanceDocument
    {
        public string ClassName { get; set; }
        public string DisplayName { get; set; }
        public string Key { get; set; }
        public string ServerId { get; set; }
        public DateTime? LatestImportDate { get; set; }
        public DateTime? LatestSuccessfulImportDate { get; set; }
        public bool? IsEnabled { get; set; }
        public string Customizations { get; set; }
        public string UpgradeInfo { get; set; }
        public bool? DeletedOnServer { get; set; }
        public bool? ClientDeletedAfter { get; set; }
        public string AccountInfo { get; set; }
        public string StateInfo { get; set; }
        public string InstanceSettings { get; set; }
        public string InstanceDescription { get; set; }

        /// <summary>
        /// Parsed with the invariant culture, so "42" gives 42 on any system. A null Key, a
        /// non-numeric Key or one outside the int range throws.
        /// </summary>
        public int DocumentId
        {
            get { return int.Parse(Key, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// These read-only aliases expose the old columns under the target document's property
        /// names.
        /// </summary>
        public string ServiceProviderId
        {
            get { return ClassName; }
        }

        public string Name
        {
            get { return DisplayName; }
        }

        public string SerializedSettings
        {
            get { return InstanceSettings; }
        }

        public string[] StartingTags { get; set; }
        public bool IsApprovedTagSource { get; set; }
    }
}
