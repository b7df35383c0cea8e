using System.Text;
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONLoginSuccess : JSONPayload
    {
        public string DecodeToken()
        {
            // Only the second dot-separated part is decoded; a token with no dot throws here.
            var payloads = m_token.Split(".");

            // The payload is URL-safe base64 ('-' and '_' for '+' and '/'), and base64 length must
            // be a multiple of four, e.g. 22 characters get two '='.
            payloads[1] = payloads[1].Replace('-', '+').Replace('_', '/');
            while(payloads[1].Length % 4 > 0)
            {
                payloads[1] += "=";
            }

            var bytes = System.Convert.FromBase64String(payloads[1]);
            m_decodedToken = Encoding.UTF8.GetString(bytes);
            return m_decodedToken;
        }

        public string       m_decodedToken = "";

        [JsonPropertyName("token")]
        public string       m_token;
    }
}
