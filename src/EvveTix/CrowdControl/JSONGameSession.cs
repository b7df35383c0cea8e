/*
 * Payload carrying one game session ID as a single string.
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONGameSession : JSONPayload
    {
        [JsonPropertyName("gameSessionID")]
        public string m_gameSessionID;
    }
}
