namespace EvveTix.CrowdControl
{
    /// <summary>
    /// Status codes of the app's simple TCP connector. The menu states (Visible and below) go in
    /// EffectStatus messages; the rest answer a request.
    /// </summary>
    public enum EffectStatus : uint
    {
        Success = 0x00,
        Failure = 0x01,
        Unavailable = 0x02,
        Retry = 0x03,
        Paused = 0x06,
        Resumed = 0x07,
        Finished = 0x08,
        Visible = 0x80,
        NotVisible = 0x81,
        Selectable = 0x82,
        NotSelectable = 0x83,
    }
}
