namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// Immutable snapshot of one folder row read from the old database; values are stored exactly
	/// as passed, with no validation or null checks.
	/// </summary>
	public class SourceFolder
	{
		private readonly int _folderId;
		private readonly string _displayName;
		private readonly int _color;
		private readonly string _key;

		public SourceFolder(int folderId, string displayName, int color, string key)
		{
			_folderId = folderId;
			_displayName = displayName;
			_color = color;
			_key = key;
		}

		public int FolderId
		{
			get { return _folderId; }
		}

		public string DisplayName
		{
			get { return _displayName; }
		}

		public int Color
		{
			get { return _color; }
		}

		public string Key
		{
			get { return _key; }
		}
	}
}
