using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Attached;

/// <summary>
/// Attached property that binds a PasswordBox's password, which WPF does not let bind itself.
/// </summary>
public static class PasswordBinding
{
    // The default differs from any bound value, so the first binding always attaches the handler.
    public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
        "Password", typeof(string), typeof(PasswordBinding),
        new FrameworkPropertyMetadata("\0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

    public static string GetPassword(DependencyObject obj) => (string)obj.GetValue(PasswordProperty);

    public static void SetPassword(DependencyObject obj, string value) => obj.SetValue(PasswordProperty, value);

    private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PasswordBox box) return;

        box.PasswordChanged -= Box_PasswordChanged;
        var password = (string)e.NewValue ?? "";
        if (box.Password != password)
            box.Password = password;
        box.PasswordChanged += Box_PasswordChanged;
    }

    private static void Box_PasswordChanged(object sender, RoutedEventArgs e)
    {
        var box = (PasswordBox)sender;
        SetPassword(box, box.Password);
    }
}
