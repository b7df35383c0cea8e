using System.Reflection;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace BepInEx_CrowdControl.Effects
{
    /// <summary>
    /// An effect that runs once per request.
    /// </summary>
    public abstract class MLCC_Effect : CCEffect
    {
        public MLCC_EffectData DataAttribute => GetType().GetCustomAttribute<MLCC_EffectData>();

        public override string ID => DataAttribute.ID;

        public abstract EffectResult OnTriggerEffect(CCEffectInstance effectInstance);

        /// <summary>
        /// An effect that cannot run now is answered Retry without being triggered.
        /// </summary>
        public override void Trigger(CCEffectInstance effectInstance)
        {
            EffectResult result = CanBeRan() ? OnTriggerEffect(effectInstance) : EffectResult.Retry;
            CrowdControl.instance.SendJSON(new JSONProgramSend(ID, effectInstance.ID, ResponseType.EffectRequest, ToStatus(result)));
        }
    }
}
