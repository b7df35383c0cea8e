/*
 * Pairs an action name with a string of data, written as "action" and "data"; data stays empty
 * unless the constructor is given some.
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONData
    {
        public JSONData(string action, string data = "")
        {
            m_action = action;
            m_data = data;
        }

        [JsonPropertyName("action")]
        public string  m_action = "";
        [JsonPropertyName("data")]
        public string m_data = "";
    }
}
