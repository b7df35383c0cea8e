/*
 * Builds an effect override message that sets the price of one effect. The constructor puts a
 * price entry in the inherited one-slot array, so a new message lists one effect with its unsigned
 * "price".
 */
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONEffectChangePrice : JSONEffectOverride<uint>
    {
        public class JSONEffectPriceEntry : JSONEffectOverrideEntry
        {
            [JsonPropertyName("price")]
            public uint m_price;

            public override void Set(string effectKey, uint price)
            {
                m_effectID = effectKey;
                m_price = price;
            }

        }


        public JSONEffectChangePrice(string effectKey, uint value)
        {
            m_effectOverrides[0] = new JSONEffectPriceEntry();
            m_effectOverrides[0].Set(effectKey, value);
        }
    }
}
