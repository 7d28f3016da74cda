/*
 * Code-behind for a popup filter control that lets its parent supply a DataTemplate through the
 * ItemTemplate dependency property, which is null by default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls.Filters;

/// <summary>
/// Interaction logic for PopupFilter.xaml
/// </summary>
public partial class PopupFilter : UserControl
{
    /// <summary>
    /// The null default means ItemTemplate stays unset until XAML or a binding provides one.
    /// </summary>
    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
        nameof(ItemTemplate),
        typeof(DataTemplate),
        typeof(PopupFilter),
        new PropertyMetadata(null));

    public PopupFilter()
    {
        InitializeComponent();
    }

    public DataTemplate? ItemTemplate
    {
        // While unset, this cast yields null, matching the nullable property type.
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }
}
