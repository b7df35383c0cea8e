using System;

namespace EvveTix.CrowdControl
{
    /// <summary>
    /// An effect the app can request. Every call below runs on the game's main thread.
    /// </summary>
    public abstract class CCEffectBase : MonoBehaviourBase
    {
        public CCEffectBase() { }

        public CCEffectBase(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// The effect's code on the wire.
        /// </summary>
        public abstract string ID { get; }

        public EffectStatus CurrentMenuState { get; set; } = EffectStatus.Visible;

        public virtual bool CanBeRan() => true;

        public virtual void OnConnected() { }

        public virtual void UpdateMenuState() { }

        /// <summary>
        /// Runs the effect for a Start request and answers it.
        /// </summary>
        public abstract void Trigger(CCEffectInstance effectInstance);

        /// <summary>
        /// Ends the running request with this id, if the effect keeps one.
        /// </summary>
        public virtual void Stop(uint id) { }

        /// <summary>
        /// Called once per update, connected or not.
        /// </summary>
        public virtual void Tick() => UpdateMenuState();

        protected static EffectStatus ToStatus(EffectResult result) => result switch
        {
            EffectResult.Success => EffectStatus.Success,
            EffectResult.Unavailable => EffectStatus.Unavailable,
            EffectResult.Retry => EffectStatus.Retry,
            _ => EffectStatus.Failure,
        };
    }
}
