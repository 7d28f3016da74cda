// Stand-in for HandyControl (not served by any registry here): its TextBox, as the plain WPF one.
namespace HandyControl.Controls
{
    /// <summary>
    /// A plain WPF text box; it keeps the WPF text box look.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}
