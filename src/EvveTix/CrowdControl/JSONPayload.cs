/*
 * Empty base class; JSONEffectSuccess, JSONGameSession and JSONLoginSuccess derive from it.
 */
namespace EvveTix.CrowdControl
{
    public class JSONPayload
    {
    }
}
