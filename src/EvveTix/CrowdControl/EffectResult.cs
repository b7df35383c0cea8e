namespace EvveTix.CrowdControl
{
    /// <summary>
    /// What an effect reports after it ran; each is answered to the app as the EffectStatus of
    /// the same name.
    /// </summary>
    public enum EffectResult
    {
        Success,
        Failure,
        Unavailable,
        Retry,
    }
}
