/*
 * Runs effect requests that last a set time. Trigger starts a request, answers the app with the
 * duration, and keeps each started request in _running. Later, Tick (when the time is up) or a
 * Stop request ends it through End. End takes the request out of the list before OnStop, so each
 * started request is stopped and reported Finished once.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace BepInEx_CrowdControl.Effects
{
    /// <summary>
    /// An effect that lasts its Duration: OnStart begins it, OnStop ends it when the time is up
    /// (force false) or on a Stop request (force true), and the app is told Finished.
    /// </summary>
    public abstract class MLCC_TimedEffect : CCEffect
    {
        public MLCC_TimedEffectData DataAttribute => GetType().GetCustomAttribute<MLCC_TimedEffectData>();

        public override string ID => DataAttribute.ID;

        private readonly List<CCEffectInstance> _running = new List<CCEffectInstance>();

        public virtual bool ShouldRun() => true;

        public override bool CanBeRan() => ShouldRun();

        public abstract EffectResult OnStart(CCEffectInstance effectInstance);

        public abstract bool OnStop(CCEffectInstance effectInstance, bool force);

        public override void Trigger(CCEffectInstance effectInstance)
        {
            EffectResult result = ShouldRun() ? OnStart(effectInstance) : EffectResult.Retry;
            // Only a request that started is sent the Duration; a Retry, Failure or Unavailable
            // answer carries 0.
            float duration = result == EffectResult.Success ? DataAttribute.Duration : 0;
            CrowdControl.instance.SendJSON(new JSONProgramSend(ID, effectInstance.ID, ResponseType.EffectRequest, ToStatus(result), duration));
            // Added after the answer is sent, so the app gets the Finished from End after the
            // start answer.
            if (result == EffectResult.Success)
                _running.Add(effectInstance);
        }

        public override void Stop(uint id)
        {
            var effectInstance = _running.Find(running => running.ID == id);
            if (effectInstance != null)
                End(effectInstance, true);
        }

        public override void Tick()
        {
            base.Tick();
            // FindAll collects the matches first, because End removes from _running while this
            // loop runs. For example, with Duration 10, a request started 10.03 s ago is ended on
            // this update.
            foreach (var effectInstance in _running.FindAll(running => running.Elapsed >= DataAttribute.Duration))
                End(effectInstance, false);
        }

        private void End(CCEffectInstance effectInstance, bool force)
        {
            _running.Remove(effectInstance);
            OnStop(effectInstance, force);
            CrowdControl.instance.SendJSON(new JSONProgramSend(ID, effectInstance.ID, ResponseType.EffectRequest, EffectStatus.Finished));
        }
    }
}
