namespace BetaScreen
{
    public partial class InfoHeadstage
    {
        // defaults until the headstage is known
        private const string cDefaultElectrodeArrayLabel = "";
        private const string cDefaultRecordingUnitSerial = "";
    }
}
