/*
 * Descriptor that an effect class carries. The timed attribute derives from it, so
 * GetCustomAttribute<MLCC_EffectData> finds either one.
 */
using System;
using EvveTix.CrowdControl.Legacy;

namespace BepInEx_CrowdControl.Effects.Data
{
    /// <summary>
    /// Marks an effect class; EffectManager registers it under ID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MLCC_EffectData : Attribute
    {
        /// <summary>
        /// Classes that share an ID overwrite each other in effectsByID, and the last one
        /// reflection yields stays.
        /// </summary>
        public string ID { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public uint Price { get; set; }
        public string[] Categories { get; set; } = [];
        public Morality Morality { get; set; }
    }
}
