/*
 * Error reply holding a "message" and a "code", both kept as strings.
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONError
    {
        [JsonPropertyName("message")]
        public string m_message = "";
        [JsonPropertyName("code")]
        public string m_code = "";
    }
}
