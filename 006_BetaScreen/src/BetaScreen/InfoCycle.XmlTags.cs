/*
 * Declares constant XML names for a cycle's serialized form: its version attribute, cycle index,
 * phases and their count.
 */
namespace BetaScreen
{
    public partial class InfoCycle
    {
        // XML tags of a cycle
        private const string cVersionAttributeTag = "Version";
        private const string cXmlTagCycleIndex = "CycleIndex";
        private const string cXmlTagIPhases = "Phases";
        private const string cXmlTagNumberOfIPhases = "Count";
    }
}
