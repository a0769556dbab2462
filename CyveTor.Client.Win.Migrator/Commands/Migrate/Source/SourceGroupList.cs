/*
 * Carries one group list's values: its id, a delete-when-not-used flag, an optional color, member
 * group ids and item rows, plus optional subject, state and tag values. Values are only stored and
 * returned as given.
 */
using System;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListItem;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public class SourceGroupList
	{
		private int _groupListId;
		private readonly bool _deleteWhenNotUsed;
		private readonly int? _color;
		private int[] _groupIds;

		/// <summary>
		/// With this constructor DeleteWhenNotUsed stays false and Color stays null, because their
		/// fields are readonly and have no setters.
		/// </summary>
		public SourceGroupList()
		{
		}

		public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
		{
			_groupListId = groupListId;
			_deleteWhenNotUsed = deleteWhenNotUsed;
			_color = color;
			// The array is kept by reference, not copied, so later changes to the caller's array
			// show through GroupIds.
			_groupIds = groupIds;
		}

		public int GroupListId
		{
			get { return _groupListId; }
			set { _groupListId = value; }
		}

		public bool DeleteWhenNotUsed
		{
			get { return _deleteWhenNotUsed; }
		}

		public int? Color
		{
			get { return _color; }
		}

		public string Subject { get; set; }
		public DateTime UpdatedDateTime { get; set; }
		public int? StateType { get; set; }
		public string State { get; set; }
		public bool? IgnoreStateChecksums { get; set; }
		public int? CurrentTagId { get; set; }
		public string CurrentTagSource { get; set; }
		public SourceGroupListItem[] Items { get; set; }

		public int[] GroupIds
		{
			get { return _groupIds; }
			set { _groupIds = value; }
		}
	}
}
