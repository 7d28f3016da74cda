// Stand-in for FontAwesome.Sharp (not served by any registry here): maps its WPF XAML namespace to the stand-in types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.awesome.incremented/wpf/xaml/fontawesome.sharp", "FontAwesome.Sharp")]
[assembly: XmlnsPrefix("http://schemas.awesome.incremented/wpf/xaml/fontawesome.sharp", "fa")]
