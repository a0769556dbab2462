/*
 * Carries one timeline's values: ids, type names, display data, source address, refresh interval
 * and text, plus optional color, sharing and server fields. Values are only stored and returned as
 * given.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	/// <summary>
	/// Snapshot of one timeline row from the old database. Every argument is stored as
	/// passed; strings may be null and no range is enforced on DisplayOrder or UpdateInterval.
	/// </summary>
	public class SourceTimeline
	{
		private int _timelineId;
		private string _typeName;
		private readonly string _displayName;
		private int _displayOrder;
		private readonly string _genericTypeName;
		private readonly string _sourceTypeName;
		private readonly string _sourceAddress;
		private readonly int _updateInterval;
		private readonly string _textData;

		/// <summary>
		/// Leaves every field at its default, with strings null and numbers 0. DisplayName,
		/// GenericTypeName, SourceTypeName, SourceAddress, UpdateInterval and TextData can then
		/// never change, since they are readonly with getters only.
		/// </summary>
		public SourceTimeline()
		{
		}

		public SourceTimeline(int timelineId, string typeName, string displayName, int displayOrder, string genericTypeName, string sourceTypeName, string sourceAddress, int updateInterval, string textData)
		{
			_timelineId = timelineId;
			_typeName = typeName;
			_displayName = displayName;
			_displayOrder = displayOrder;
			_genericTypeName = genericTypeName;
			_sourceTypeName = sourceTypeName;
			_sourceAddress = sourceAddress;
			_updateInterval = updateInterval;
			_textData = textData;
		}

		/// <summary>
		/// TimelineId, TypeName and DisplayOrder are the only constructor values that stay writable
		/// afterwards.
		/// </summary>
		public int TimelineId
		{
			get { return _timelineId; }
			set { _timelineId = value; }
		}

		public string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}

		public string DisplayName
		{
			get { return _displayName; }
		}

		public int DisplayOrder
		{
			get { return _displayOrder; }
			set { _displayOrder = value; }
		}

		public string GenericTypeName
		{
			get { return _genericTypeName; }
		}

		public string SourceTypeName
		{
			get { return _sourceTypeName; }
		}

		public string SourceAddress
		{
			get { return _sourceAddress; }
		}

		public int UpdateInterval
		{
			get { return _updateInterval; }
		}

		/// <summary>
		/// Neither constructor sets these four auto-properties, so they stay null until assigned.
		/// </summary>
		public string Color { get; set; }
		public bool? IsCommon { get; set; }
		public bool? IsShared { get; set; }
		public int? ServerId { get; set; }

		public string TextData
		{
			get { return _textData; }
		}
	}
}
