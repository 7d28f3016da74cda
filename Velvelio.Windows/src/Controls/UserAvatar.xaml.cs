using System.Windows.Controls;

namespace Velvelio.Windows.Views.Controls;

/// <summary>
/// Logique d'interaction pour UserAvatar.xaml
/// </summary>
public partial class UserAvatar : UserControl
{
    /// <summary>
    /// The avatar content is defined in the XAML.
    /// </summary>
    public UserAvatar()
    {
        InitializeComponent();
    }
}
