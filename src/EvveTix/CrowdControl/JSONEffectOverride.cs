using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    /// <summary>
    /// T is the type of the value that each entry's Set accepts.
    /// </summary>
    public class JSONEffectOverride<T>
    {
        public class JSONEffectOverrideEntry
        {
            [JsonPropertyName("effectID")]
            public string m_effectID = "";

            [JsonPropertyName("type")]
            public string m_type = "game";

            /// <summary>
            /// The base does nothing; each subclass writes the effect ID and its own field.
            /// </summary>
            public virtual void Set(string effectKey, T value) { }
        }

        [JsonPropertyName("gamePackID")]
        public string m_gamePackID = CrowdControl.GameKey;

        [JsonIgnore]
        public JSONEffectOverrideEntry[] m_effectOverrides = new JSONEffectOverrideEntry[1];

        /// <summary>
        /// The entries as objects, so each is written as its subclass, with its own field.
        /// </summary>
        [JsonPropertyName("effectOverrides")]
        public object[] EffectOverrides => m_effectOverrides;
    }
}
