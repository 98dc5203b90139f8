/*
 * Choices for a filename addition: nothing, the date, or date and time.
 */
namespace GalteLio.Persistance
{
    public enum EnFilenamePrefixSuffix
    {
        None = 0,
        Date = 1, 
        DateTime = 2
    }
}
