/*
 * Code-behind for a user control that exposes a bindable Text dependency property, with a Spanish
 * default about clearing the current search and filters.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;
/// <summary>
/// Lógica de interacción para ClearFiltersButton.xaml
/// </summary>
public partial class ClearFiltersButton : UserControl
{
    public ClearFiltersButton()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered as a dependency property so XAML can set, bind or style Text; instances that
    /// never set it get the metadata default string.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(ClearFiltersButton),
            new PropertyMetadata("Borrar la búsqueda y los filtros actuales"));

    /// <summary>
    /// WPF bindings call GetValue and SetValue directly, so logic added to this wrapper would be
    /// skipped.
    /// </summary>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
