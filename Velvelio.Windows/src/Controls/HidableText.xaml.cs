using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour HidableText.xaml
/// </summary>
public partial class HidableText : UserControl
{
    /// <summary>
    /// The TextBlock and Lock elements used in OnIsHiddenChanged are created by
    /// InitializeComponent.
    /// </summary>
    public HidableText()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Registered with a change callback, so setting TextToHide alone also updates the
    /// displayed text.
    /// </summary>
    public static readonly DependencyProperty TextToHideProperty =
        DependencyProperty.Register("TextToHide", typeof(string), typeof(HidableText), new PropertyMetadata(null, OnIsHiddenChanged));

    public string TextToHide
    {
        get { return (string)GetValue(TextToHideProperty); }
        set { SetValue(TextToHideProperty, value); }
    }

    /// <summary>
    /// Defaults to false. The callback runs only when the value actually changes, so it never fires
    /// for the initial default.
    /// </summary>
    public static readonly DependencyProperty IsHiddenProperty =
        DependencyProperty.Register("IsHidden", typeof(bool), typeof(HidableText), new PropertyMetadata(false, OnIsHiddenChanged));

    public bool IsHidden
    {
        get { return (bool)GetValue(IsHiddenProperty); }
        set { SetValue(IsHiddenProperty, value); }
    }

    private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        HidableText hidableText = (HidableText)d;
        // The text is copied here, on each IsHidden or TextToHide change, before the visibility check.
        hidableText.TextBlock.Text = hidableText.TextToHide;
        if (hidableText.IsHidden)
        {
            hidableText.TextBlock.Visibility= Visibility.Hidden;
            hidableText.Lock.Visibility = Visibility.Visible;
        }
        else
        {
            hidableText.TextBlock.Visibility = Visibility.Visible;
            hidableText.Lock.Visibility = Visibility.Hidden;
        }
    }
}
