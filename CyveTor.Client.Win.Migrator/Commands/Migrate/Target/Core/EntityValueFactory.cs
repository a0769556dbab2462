/*
 * Builds the field-value sets for migrated folders, groups, group lists and activities. It
 * translates source ids through id maps supplied by the caller and picks keys and names according
 * to the timeline type. Each Create method passes its pairs to EntityValues.CreateNonNullValues.
 * CreateFolderValues and CreateGroupValues work out the key, name and display name, and group
 * values also draw on fields stored in the group's text data. The maps are read with the indexer,
 * so a missing source id throws KeyNotFoundException. Folders must therefore be mapped before
 * groups, and groups and group lists before activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
	public static class EntityValueFactory
	{
		public static EntityValues CreateFolder(string timelineType, SourceFolder folder)
		{
			// The key, name and display name depend on the timeline type, as worked out in
			// CreateFolderValues.
			CreateFolderValues(timelineType, folder, out var key, out var name, out var displayName);
			return EntityValues.CreateNonNullValues(new[]
			{
				new KeyValuePair<string, object>("Name", name),
				new KeyValuePair<string, object>("DisplayName", displayName),
				new KeyValuePair<string, object>("Color", folder.Color.ToRgbString()),
				new KeyValuePair<string, object>("Key", key)
			});
		}

		public static EntityValues CreateGroup(string timelineType, SourceGroup group, Dictionary<int, int> folderIdMap)
		{
			// The values returned here are the group's text-data pairs with "Name" removed, and
			// also "_executableProduct" on the Application timeline. Name is added back below from
			// the derived name.
			CreateGroupValues(timelineType, group, out var key, out var name, out var displayName, out var values);
			// DeleteWhenNotUsed turns true into null and keeps false as false, so only an explicit
			// false is passed on. A null FolderId stays null and is never looked up.
			return EntityValues.CreateNonNullValues(values
				.Append(new KeyValuePair<string, object>("Name", name))
				.Append(new KeyValuePair<string, object>("Color", group.Color.ToRgbString()))
				.Append(new KeyValuePair<string, object>("SkipColor", group.SkipColor))
				.Append(new KeyValuePair<string, object>("Icon16", group.Icon16))
				.Append(new KeyValuePair<string, object>("Icon32", group.Icon32))
				.Append(new KeyValuePair<string, object>("FolderId", (group.FolderId != null) ? new int?(folderIdMap[group.FolderId.Value]) : null))
				.Append(new KeyValuePair<string, object>("Key", key))
				.Append(new KeyValuePair<string, object>("DisplayName", displayName))
				.Append(new KeyValuePair<string, object>("DeleteWhenNotUsed", group.DeleteWhenNotUsed ? null : new bool?(false)))
				.ToArray());
		}

		public static EntityValues CreateGroupList(SourceGroupList groupList, Dictionary<int, int> groupIdMap)
		{
			// Each source group id is translated through groupIdMap, and an empty id list gives an
			// empty array. A null Color becomes null rather than an RGB string.
			return EntityValues.CreateNonNullValues(new[]
			{
				new KeyValuePair<string, object>("Color", (groupList.Color == null) ? null : groupList.Color.Value.ToRgbString()),
				new KeyValuePair<string, object>("GroupIds", groupList.GroupIds.Select(id => groupIdMap[id]).ToArray()),
				new KeyValuePair<string, object>("DeleteWhenNotUsed", groupList.DeleteWhenNotUsed ? null : new bool?(false))
			});
		}

		public static EntityValues CreateActivity(string timelineType, SourceActivity activity, Dictionary<int, string> groupKeyHashes, Dictionary<int, int> groupIdMap, Dictionary<int, int> groupListIdMap, Dictionary<int, int> relatedActivityIdMap)
		{
			// A null result tells the caller to skip this activity, because its start and end
			// times do not make a valid interval.
			ActivityTimeInterval activityTimeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
			if (activityTimeInterval == null)
			{
				return null;
			}
			// IsIdle is set only on the computer-usage timeline: false when the group's display key
			// equals Active, ignoring case, true otherwise. Activities there must have a GroupId
			// present in groupKeyHashes, or this line throws.
			bool? isIdle = (timelineType != ChangeLogSchemas.ComputerUsage.Type.Name) ? null : new bool?(!ComputerUsageKeys.GetDisplayKeyFromKeyHash(groupKeyHashes[activity.GroupId.Value]).Equals(ComputerUsageKeys.Active, StringComparison.OrdinalIgnoreCase));
			// Activities on the Tag timeline get a null Name.
			string displayName = (timelineType != ChangeLogSchemas.Tag.Type.Name) ? activity.DisplayName : null;
			// Text-data values are mapped with relatedActivityIdMap, so references to related
			// activities carry their target ids.
			return EntityValues.CreateNonNullValues(SourceEntityTextDataHelper.GetMappedValuesFromTextData(activity.TextData, relatedActivityIdMap)
				.Append(new KeyValuePair<string, object>("Name", displayName))
				.Append(new KeyValuePair<string, object>("GroupId", (activity.GroupId != null) ? new int?(groupIdMap[activity.GroupId.Value]) : null))
				.Append(new KeyValuePair<string, object>("GroupListId", (activity.GroupListId != null) ? new int?(groupListIdMap[activity.GroupListId.Value]) : null))
				.Append(new KeyValuePair<string, object>("IsIdle", isIdle))
				.Append(activityTimeInterval.CreateFieldValue())
				.ToArray());
		}

		public static void CreateFolderValues(string timelineType, SourceFolder folder, out string key, out string name, out string displayName)
		{
			if (timelineType == ChangeLogSchemas.Document.Type.Name)
			{
				// On the Document timeline, the key and name are resolved from the key hash and
				// fall back to DisplayName when the hash is unknown.
				key = DocumentFolderKeys.GetDisplayKeyFromKeyHash(folder.Key) ?? folder.DisplayName;
				name = DocumentFolderKeys.GetDisplayNameFromKeyHash(folder.Key) ?? folder.DisplayName;
				// DisplayName is kept only when the hash resolves to a known name and DisplayName
				// is not empty; otherwise it is null.
				displayName = (DocumentFolderKeys.GetDisplayNameFromKeyHash(folder.Key) != null && folder.DisplayName != "") ? folder.DisplayName : null;
				return;
			}
			// On all other timelines, DisplayName serves as both key and name.
			key = name = folder.DisplayName;
			displayName = null;
		}

		public static void CreateGroupValues(string timelineType, SourceGroup group, out string key, out string name, out string displayName, out KeyValuePair<string, object>[] values)
		{
			// An empty map is passed, so ids inside group text data are not remapped.
			values = SourceEntityTextDataHelper.GetMappedValuesFromTextData(group.TextData, new Dictionary<int, int>()).ToArray();
			if (timelineType == ChangeLogSchemas.ComputerUsage.Type.Name)
			{
				key = ComputerUsageKeys.GetDisplayKeyFromKeyHash(group.Key) ?? group.DisplayName;
				name = ComputerUsageKeys.GetDisplayNameFromKeyHash(group.Key) ?? group.DisplayName;
				// DisplayName is kept only when it differs from the derived name. For example,
				// DisplayName "Work" with name "Working" keeps "Work", while equal values give
				// null.
				displayName = (!string.IsNullOrEmpty(group.DisplayName) && name != group.DisplayName) ? group.DisplayName : null;
			}
			else if (timelineType != ChangeLogSchemas.Application.Type.Name)
			{
				if (timelineType != ChangeLogSchemas.Document.Type.Name)
				{
					key = name = group.DisplayName;
					displayName = null;
				}
				else
				{
					// SingleOrDefault throws if the text data holds duplicate "_keyHash" entries.
					// A missing entry yields a pair whose Value is null, so the key becomes an
					// empty string.
					key = (string)values.SingleOrDefault(kv => kv.Key == "_keyHash").Value ?? string.Empty;
					name = (string)values.SingleOrDefault(kv => kv.Key == "Name").Value ?? group.DisplayName;
					displayName = (!string.IsNullOrEmpty(group.DisplayName) && name != group.DisplayName) ? group.DisplayName : null;
				}
			}
			else
			{
				string executableName = (string)values.SingleOrDefault(kv => kv.Key == "_executableName").Value;
				string executableProduct = (string)values.SingleOrDefault(kv => kv.Key == "_executableProduct").Value;
				string textDataName = (string)values.SingleOrDefault(kv => kv.Key == "Name").Value;
				// For example, executable "app.exe" with an empty product and text name "App"
				// gives "app.exe|App". Null parts format as empty, so "app.exe|" results when both
				// are null.
				key = string.Format("{0}|{1}", executableName, string.IsNullOrEmpty(executableProduct) ? textDataName : executableProduct);
				name = textDataName ?? group.DisplayName;
				displayName = (!string.IsNullOrEmpty(group.DisplayName) && name != group.DisplayName) ? group.DisplayName : null;
				if (executableProduct != null)
				{
					values = values.Where(kv => kv.Key != "_executableProduct").ToArray();
				}
			}
			// "Name" is removed so the Name pair that callers append is not duplicated.
			values = values.Where(kv => kv.Key != "Name").ToArray();
		}
	}
}
