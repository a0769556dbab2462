namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public class SourceGroupList
	{
		private readonly int _groupListId;
		private readonly bool _deleteWhenNotUsed;
		/// <summary>
		/// Null means the old list had no colour; a value is carried over unchanged.
		/// </summary>
		private readonly int? _color;
		/// <summary>
		/// The array reference is kept as given, so changes made by the caller after construction
		/// show through GroupIds.
		/// </summary>
		private readonly int[] _groupIds;

		public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
		{
			_groupListId = groupListId;
			_deleteWhenNotUsed = deleteWhenNotUsed;
			_color = color;
			_groupIds = groupIds;
		}

		public int GroupListId
		{
			get { return _groupListId; }
		}

		public bool DeleteWhenNotUsed
		{
			get { return _deleteWhenNotUsed; }
		}

		public int? Color
		{
			get { return _color; }
		}

		public int[] GroupIds
		{
			get { return _groupIds; }
		}
	}
}
