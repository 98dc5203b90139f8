// Stand-in for the Syncfusion WPF controls (Diagram, DockingManager), written from this project's callers; it
// is not the vendor's code. It maps the XAML namespace the project's windows use onto the stand-in's namespaces.

using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Diagram")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
