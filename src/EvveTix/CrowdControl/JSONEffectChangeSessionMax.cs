/*
 * Builds an effect override message that caps how often one effect may be used in a session. The
 * constructor fills the inherited one-slot array with an entry holding the effect ID and the
 * unsigned "sessionMax".
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONEffectChangeSessionMax : JSONEffectOverride<uint>
    {
        public class JSONEffectSessionEntry : JSONEffectOverrideEntry
        {
            [JsonPropertyName("sessionMax")]
            public uint m_sessionMax;

            public override void Set(string effectKey, uint max)
            {
                m_effectID = effectKey;
                m_sessionMax = max;
            }

        }

        public JSONEffectChangeSessionMax(string effectKey, uint value)
        {
            m_effectOverrides[0] = new JSONEffectSessionEntry();
            m_effectOverrides[0].Set(effectKey, value);
        }
    }
}
