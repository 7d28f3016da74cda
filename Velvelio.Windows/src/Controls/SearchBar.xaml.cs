/*
 * Control whose base type comes from its XAML declaration. It loads that layout and exposes a
 * bindable Placeholder string dependency property.
 */
using HandyControl.Controls;
using System.Windows;

namespace Velvelio.Windows.Views.Controls;

public partial class SearchBar
{
    public SearchBar()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The hint text, empty by default.
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register("Placeholder", typeof(string), typeof(SearchBar), new PropertyMetadata(string.Empty));

    /// <summary>
    /// This is a CLR wrapper only. Bindings and styles read and write PlaceholderProperty directly
    /// and bypass these accessors.
    /// </summary>
    public string Placeholder
    {
        get { return (string)GetValue(PlaceholderProperty); }
        set { SetValue(PlaceholderProperty, value); }
    }
}
