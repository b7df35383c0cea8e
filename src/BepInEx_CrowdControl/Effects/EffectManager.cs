using System;
using System.Reflection;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace BepInEx_CrowdControl.Effects
{
    public static class EffectManager
    {
        /// <summary>
        /// Creates one instance of every effect class in the assembly that carries an
        /// MLCC_EffectData or MLCC_TimedEffectData attribute, kept by its ID.
        /// </summary>
        public static void RegisterEffects(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsAbstract || type.GetCustomAttribute<MLCC_EffectData>() is not { } data)
                    continue;
                CrowdControl.instance.effectsByID[data.ID] = (CCEffectBase)Activator.CreateInstance(type, nonPublic: true);
            }
        }
    }
}
