using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Common.Messaging
{
    /// <summary>
    /// One line of the message channel, as JSON: a request names its type and carries its body,
    /// a response carries its body, the end of the responses has End set, and a failed request
    /// ends with the Error line instead.
    /// </summary>
    public class MessageLine
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Request { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JToken Body { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool End { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ExceptionInfo Error { get; set; }

        /// <summary>
        /// The name of the pipe that the instance's tracker listens on.
        /// </summary>
        public static string GetPipeName(string instanceName)
        {
            return "CyveTor.Messaging." + instanceName;
        }
    }
}
