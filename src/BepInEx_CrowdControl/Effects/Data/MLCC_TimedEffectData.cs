using System;

namespace BepInEx_CrowdControl.Effects.Data
{
    /// <summary>
    /// Marks a timed effect; it is stopped Duration seconds after it starts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MLCC_TimedEffectData : MLCC_EffectData
    {
        public float Duration { get; set; }
    }
}
