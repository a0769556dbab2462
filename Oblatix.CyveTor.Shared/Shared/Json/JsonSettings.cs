using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Json
{
    /// <summary>
    /// The serializer settings the stored documents are read and written with.
    /// </summary>
    public static class JsonSettings
    {
        public static readonly JsonSerializerSettings Default = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };
    }
}
