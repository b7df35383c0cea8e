/*
 * Payload that reports a successful effect by listing game session IDs.
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONEffectSuccess : JSONPayload
    {
        [JsonPropertyName("gameSessionID")]
        public string[] m_gameSessionID;

    }
}
