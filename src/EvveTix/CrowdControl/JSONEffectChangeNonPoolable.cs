/*
 * Builds an effect override message that marks one effect as unpoolable or poolable. The
 * constructor fills the single slot of the inherited override array with an entry holding the
 * effect ID and the "unpoolable" flag, beside the inherited "type" of "game".
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONEffectChangeNonPoolable : JSONEffectOverride<bool>
    {
        public class JSONEffectNonPoolableEntry : JSONEffectOverrideEntry
        {
            [JsonPropertyName("unpoolable")]
            public bool m_unPoolable;

            public override void Set(string key, bool unPoolable)
            {
                m_effectID = key;
                m_unPoolable = unPoolable;
            }
        }

        public JSONEffectChangeNonPoolable(string effectKey, bool value)
        {
            // Slot 0 must hold this subclass, because the base entry's Set does nothing and has no
            // flag field.
            m_effectOverrides[0] = new JSONEffectNonPoolableEntry();
            m_effectOverrides[0].Set(effectKey, value);
        }
    }
}
