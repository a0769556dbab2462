/*
 * Holds one folder record as a plain mutable object. The four-argument constructor fills the core
 * fields, and all remaining values are set afterwards through properties, so callers choose what
 * to populate.
 */
using System.Globalization;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Folder;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// Snapshot of one folder row read from the old database; values are stored exactly
	/// as passed, with no validation or null checks.
	/// </summary>
	public class SourceFolder
	{
		private int _folderId;
		private string _displayName;
		private string _color;
		private string _key;

		/// <summary>
		/// Leaves FolderId at 0 and every string null until properties are assigned.
		/// </summary>
		public SourceFolder()
		{
		}

		public SourceFolder(int folderId, string displayName, int color, string key)
		{
			_folderId = folderId;
			_displayName = displayName;
			// The integer colour is stored as invariant-culture decimal text, so 255 becomes "255"
			// on any machine locale.
			_color = color.ToString(CultureInfo.InvariantCulture);
			_key = key;
		}

		public int FolderId
		{
			get { return _folderId; }
			set { _folderId = value; }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string Color
		{
			get { return _color; }
			set { _color = value; }
		}

		public int TimelineId { get; set; }
		public int Sequence { get; set; }
		public EntityType Type { get; set; }
		public bool IsNested { get; set; }
		public bool IsCascadeSupported { get; set; }
		public int? ParentId { get; set; }
		public string AutoStarts { get; set; }
		public string AutoStops { get; set; }

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}
	}
}
