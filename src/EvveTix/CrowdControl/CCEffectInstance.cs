using System.Diagnostics;

namespace EvveTix.CrowdControl
{
    /// <summary>
    /// One request for an effect, handed to the effect when it runs.
    /// </summary>
    public class CCEffectInstance
    {
        public CCEffectInstance(JSONProgramGet request)
        {
            Request = request;
        }

        public JSONProgramGet Request { get; }

        public uint ID => Request.m_id;

        /// <summary>
        /// Seconds since the effect started; a timed effect ends when this reaches its Duration.
        /// </summary>
        public float Elapsed => (float)_clock.Elapsed.TotalSeconds;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
    }
}
