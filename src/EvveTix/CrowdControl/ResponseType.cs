namespace EvveTix.CrowdControl
{
    /// <summary>
    /// EffectRequest answers a request by its id; EffectStatus updates the menu entry of an
    /// effect code, with id 0.
    /// </summary>
    public enum ResponseType : uint
    {
        EffectRequest = 0x00,
        EffectStatus = 0x01,
        KeepAlive = 0xFF,
    }
}
