using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Json;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The named values of one timeline entity (folder, group, group list or activity), kept in
    /// the order given; stored as one JSON object.
    /// </summary>
    public class EntityValues
    {
        private readonly KeyValuePair<string, object>[] _values;

        private EntityValues(KeyValuePair<string, object>[] values)
        {
            _values = values;
        }

        public IEnumerable<KeyValuePair<string, object>> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Leaves out every value that is null.
        /// </summary>
        public static EntityValues CreateNonNullValues(KeyValuePair<string, object>[] values)
        {
            return new EntityValues(values.Where(v => v.Value != null).ToArray());
        }

        public string ToJson()
        {
            var serializer = JsonSerializer.Create(JsonSettings.Default);
            var json = new JObject();
            foreach (var value in _values)
            {
                json.Add(value.Key, JToken.FromObject(value.Value, serializer));
            }
            return json.ToString(Formatting.None);
        }
    }
}
