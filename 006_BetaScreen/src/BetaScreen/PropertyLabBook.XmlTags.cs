/*
 * Declares constant XML names for a lab book's serialized form: a version attribute name and one
 * element name per lab book field, each carrying the LabBook prefix.
 */
namespace BetaScreen
{
    public partial class PropertyLabBook
    {
        // XML tags of the lab book
        private const string cVersionAttributeTag = "Version";
        private const string cXmlTagProject = "LabBookProject";
        private const string cXmlTagLabBookExperiment = "LabBookExperiment";
        private const string cXMLTagLabBookInstitution = "LabBookInstitution";
        private const string cXMLTagLabBookDirector = "LabBookDirector";
        private const string cXMLTagLabBookAssistant = "LabBookAssistant";
        private const string cXMLTagLabBookCompound = "LabBookCompound";
        private const string cXMLTagLabBookMedium = "LabBookMedium";
        private const string cXMLTagLabBookNotes = "LabBookNotes";
    }
}
