namespace BetaScreen
{
    public partial class PropertyExperimentFlow
    {
        // XML tags of the experiment flow
        private const string cVersionAttributeTag = "Version";
    }
}
