using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
	public static class SourceEntityTextDataHelper
	{
		public const string RelatedActivityId = "RelatedActivityId";

		/// <summary>
		/// The text data is a JSON object; each of its fields becomes one value, in order. A
		/// RelatedActivityId names an old activity and is mapped to the new one. No text data gives
		/// no values.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
		{
			if (string.IsNullOrEmpty(textData))
			{
				return Enumerable.Empty<KeyValuePair<string, object>>();
			}
			return JObject.Parse(textData).Properties().Select(p => new KeyValuePair<string, object>(
				p.Name,
				p.Name == RelatedActivityId ? relatedActivityIdMap[(int)p.Value] : ((JValue)p.Value).Value)).ToArray();
		}
	}
}
