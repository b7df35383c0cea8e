// The effects name this enum both as Morality and as EvveTix.CrowdControl.Legacy.Morality; the
// global alias lets the short name reach the same type.
global using Morality = EvveTix.CrowdControl.Legacy.Morality;

namespace EvveTix.CrowdControl.Legacy
{
    public enum Morality
    {
        Neutral,
        Good,
        Evil,
    }
}
