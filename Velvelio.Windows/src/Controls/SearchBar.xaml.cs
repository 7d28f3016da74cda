using HandyControl.Controls;
using System.Windows;

namespace Velvelio.Windows.Views.Controls;

public partial class SearchBar
{
    /// <summary>
    /// The base class is declared in the XAML, since this partial names none.
    /// </summary>
    public SearchBar()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Typed as int with a default of 0, so bound values must convert to int.
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register("Placeholder", typeof(int), typeof(SearchBar), new PropertyMetadata(0));

    public int Placeholder
    {
        get { return (int)GetValue(PlaceholderProperty); }
        set { SetValue(PlaceholderProperty, value); }
    }
}
