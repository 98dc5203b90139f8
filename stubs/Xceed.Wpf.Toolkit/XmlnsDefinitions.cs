// Stand-in for the Xceed Extended WPF Toolkit, written from this project's callers; it is not the vendor's
// code. It maps the XAML namespace the project's views use onto the stand-in's namespace.

using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
