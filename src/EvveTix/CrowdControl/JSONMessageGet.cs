/*
 * Envelope of an incoming message: "domain", "type", "payload" and an unsigned "timestamp".
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONMessageGet
    {
        [JsonPropertyName("domain")]
        public string m_domain;

        [JsonPropertyName("type")]
        public string m_type;

        /// <summary>
        /// Declared as object, so System.Text.Json reads it as a JsonElement that can be converted
        /// once the type is known.
        /// </summary>
        [JsonPropertyName("payload")]
        public object  m_payload;

        [JsonPropertyName("timestamp")]
        public ulong m_timestamp;
    }
}
