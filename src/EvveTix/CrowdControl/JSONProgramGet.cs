/*
 * Describes an incoming request: how many and for how long, an ID, a type, a code, the viewer,
 * named parameters, and lists of target and viewer profiles. Viewer profiles and parameters are
 * nested classes. Each string, array and dictionary starts empty rather than null, so when a
 * property is missing from the JSON, the field is left empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONProgramGet
    {
        /// <summary>
        /// Profile of one viewer or target. Its subscriptions list starts as an empty array, not
        /// null.
        /// </summary>
        public class JSONProgramGetViewer
        {
            [JsonPropertyName("profile")]
            public string m_profile = "";

            [JsonPropertyName("originID")]
            public string m_originID = "";

            [JsonPropertyName("ccUID")]
            public string m_ccUID = "";

            [JsonPropertyName("name")]
            public string m_name = "";

            [JsonPropertyName("image")]
            public string m_image = "";

            [JsonPropertyName("subscriptions")]
            public string[] m_subscriptions = System.Array.Empty<string>();
        }

        /// <summary>
        /// One named parameter, with its title, its type and its value, all kept as strings.
        /// </summary>
        public class JSONProgramGetParam
        {
            [JsonPropertyName("title")]
            public string m_title = "";

            [JsonPropertyName("type")]
            public string m_type = "";

            [JsonPropertyName("value")]
            public string m_value = "";
        }

        /// <summary>
        /// Backed by a byte. Without a string enum converter, System.Text.Json reads and writes it
        /// as a number, so Login arrives as 240 (0xF0) and KeepAlive as 255 (0xFF).
        /// </summary>
        public enum JSONProgramGetType : byte
        {
            Test = 0,
            Start = 0x01,
            Stop = 0x02,
            GenericEvent = 0x10,
            RpcResponse = 0xD0,
            PlayerInfo = 0xE0,
            Login = 0xF0,
            KeepAlive = 0xFF,
        }

        [JsonPropertyName("quantity")]
        public uint m_quantity;

        [JsonPropertyName("duration")]
        public uint m_duration;

        [JsonPropertyName("id")]
        public uint m_id;

        /// <summary>
        /// When "type" is absent, this keeps the default 0, which is Test.
        /// </summary>
        [JsonPropertyName("type")]
        public JSONProgramGetType m_type;

        [JsonPropertyName("code")]
        public string m_code = "";

        [JsonPropertyName("viewer")]
        public string m_viewer = "";

        /// <summary>
        /// Keyed by the parameter's name in the JSON object; each value holds that parameter's
        /// title, type and value.
        /// </summary>
        [JsonPropertyName("parameters")]
        public Dictionary<string, JSONProgramGetParam> m_parameters = new Dictionary<string, JSONProgramGetParam>();

        /// <summary>
        /// Targets and viewers share one profile class.
        /// </summary>
        [JsonPropertyName("targets")]
        public JSONProgramGetViewer[] m_targets = System.Array.Empty<JSONProgramGetViewer>();

        [JsonPropertyName("viewers")]
        public JSONProgramGetViewer[] m_viewers = System.Array.Empty<JSONProgramGetViewer>();

    }
}
