/*
 * Abstract base for view settings that adds nothing to Settings.
 */
namespace NorneMex.Core.Instruments.Accessories
{
    public abstract class ViewSettings : Settings
    {
    }
}
