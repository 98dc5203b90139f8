/*
 * Extends the standard DescriptionAttribute with a second text, ExtraDescription, which the
 * constructor sets once beside the base Description.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GalteLio.Parameter
{
    public class ExtraDescriptionAttribute : DescriptionAttribute
    {
        public string ExtraDescription { get; private set; }

        public ExtraDescriptionAttribute(string description, string extraDescription) : base(description)
        {
            ExtraDescription = extraDescription;
        }
    }
}
