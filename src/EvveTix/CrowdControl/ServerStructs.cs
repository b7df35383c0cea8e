/*
 * Defines message shapes serialized with System.Text.Json, where JsonPropertyName maps each
 * m_-prefixed field to its JSON key. Types with constructors are built in code. JSONWhoAmI,
 * JSONSubResult and JSONWebMessageGet have none and get values only from initializers or
 * deserialization. JSONProgramSend is the type registered with the source-generated MyJsonContext.
 */
using System;
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    public class JSONRequestUser
    {
        [JsonPropertyName("token")]
        public string m_token = "";
    }

    public class JSONSubResult : JSONPayload
    {
        [JsonPropertyName("success")]
        public string[] m_success;

        [JsonPropertyName("failure")]
        public string[] m_failure;
    }

    public class JSONSubscribe
    {
        public JSONSubscribe(string hash)
        {
            token = hash;
            // Every subscription asks for the same three topics; only the token varies.
            topics = new string[] { "session/self", "prv/self", "pub/self" };
        }

        [JsonPropertyName("topics")]
        public string[] topics;

        [JsonPropertyName("token")]
        public string token = "";
    }

    public class JSONWhoAmI : JSONPayload
    {
        [JsonPropertyName("connectionID")]
        public string m_connectionID;
    }

    public class JSONStartSession
    {
        /// <summary>
        /// Because of params, callers can pass report arguments inline. When no extra arguments are
        /// given, m_effectReportArgs is an empty array rather than null.
        /// </summary>
        public JSONStartSession(string gamePackID, params string[] effectReportArgs)
        {
            m_gamePackID = gamePackID;
            m_effectReportArgs = effectReportArgs;
        }

        [JsonPropertyName("effectReportArgs")]
        public string[] m_effectReportArgs;

        [JsonPropertyName("gamePackID")]
        public string m_gamePackID = "";
    }

    public class JSONStopSession
    {
        public JSONStopSession(string gameSessionID)
        {
            m_gameSessionID = gameSessionID;
        }

        [JsonPropertyName("gameSessionID")]
        public string m_gameSessionID = "";
    }

    public class JSONRequestEffect
    {
        public JSONRequestEffect(string gameSessionID, string effectID, params string[] parameterList)
        {
            m_gameSessionID = gameSessionID;
            m_effectID = effectID;
            // Source details always start with type "crowd-control-test" and effectType with
            // "game", unless they are changed after construction.
            m_sourceDetails = new JSONRequestSourceDetails();
            for (int i = 0; i < parameterList.Length; i += 2)
            {
            }
        }

        [JsonPropertyName("gameSessionID")]
        public string m_gameSessionID;

        [JsonPropertyName("sourceDetails")]
        public JSONRequestSourceDetails m_sourceDetails;

        [JsonPropertyName("effectID")]
        public string m_effectID;

        [JsonPropertyName("effectType")]
        public string m_effectType = "game";

        public class JSONRequestSourceDetails
        {
            [JsonPropertyName("type")]
            public string m_type = "crowd-control-test";
        }
    }

    public class JSONWebMessageGet
    {
        [JsonPropertyName("result")]
        public JSONWebMessageGetResult m_result;

        public class JSONWebMessageGetResult
        {
            [JsonPropertyName("data")]
            public System.Object m_data;
        }
    }

    public class JSONProgramSend
    {
        public JSONProgramSend(string code, uint id, ResponseType type, EffectStatus status, float timeRemaining = 0)
        {
            m_code = code;
            m_id = id;
            // Enums are stored as their numeric values, so the JSON carries numbers, not names.
            m_type = (uint)type;
            m_status = (uint)status;
            // Converts seconds to whole milliseconds: 1.5 becomes 1500 and 0.0004 rounds to 0.
            // Negative input and NaN fail the test and are sent as 0. Convert.ToUInt32 rounds to
            // nearest and throws OverflowException above the uint range.
            m_timeRemaining = timeRemaining >= 0 ? System.Convert.ToUInt32(timeRemaining * 1000.0f) : 0;
        }

        public JSONProgramSend(ResponseType type)
        {
            // Only type is set here; id, status and timeRemaining stay 0, and code and message
            // stay empty strings.
            m_type = (uint)type;  
        }

        [JsonPropertyName("id")]
        public uint m_id;

        [JsonPropertyName("type")]
        public uint m_type;

        [JsonPropertyName("status")]
        public uint m_status;

        [JsonPropertyName("timeRemaining")]
        public uint m_timeRemaining;

        [JsonPropertyName("code")]
        public string m_code = "";

        [JsonPropertyName("message")]
        public string m_message = "";
    }
}
