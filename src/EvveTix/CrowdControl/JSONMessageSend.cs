/*
 * Outgoing message: an action name, plus a nested data object that stays null until it is
 * assigned.
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONMessageSend
    {
        public JSONMessageSend(string action)
        {
            m_action = action;
        }

        [JsonPropertyName("action")]
        public string m_action;

        [JsonPropertyName("data")]
        public JSONData m_data;
    }
} 
