/*
 * Class with no members, so an instance serializes to an empty JSON object.
 */
namespace EvveTix.CrowdControl
{
    public class JSONPing
    {

    }
}
