// Stand-in for HandyControl (not served by any registry here): its message box, as a plain WPF window.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HandyControl.Tools;

namespace HandyControl.Controls
{
    /// <summary>
    /// Modal message box with an icon glyph and buttons captioned in the language set by
    /// ConfigHelper.SetLang. Closing it without a button gives the default result.
    /// </summary>
    public static class MessageBox
    {
        private static readonly Brush ErrorBrush = new SolidColorBrush(Color.FromRgb(0xC6, 0x28, 0x28));
        private static readonly Brush WarningBrush = new SolidColorBrush(Color.FromRgb(0xEF, 0x6C, 0x00));
        private static readonly Brush InfoBrush = new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0));
        private static readonly Brush SuccessBrush = new SolidColorBrush(Color.FromRgb(0x2E, 0x7D, 0x32));

        public static MessageBoxResult Error(string messageBoxText, string caption)
            => Show(messageBoxText, caption, MessageBoxButton.OK, "✖", ErrorBrush, MessageBoxResult.OK);

        public static MessageBoxResult Warning(string messageBoxText, string caption)
            => Show(messageBoxText, caption, MessageBoxButton.OK, "⚠", WarningBrush, MessageBoxResult.OK);

        public static MessageBoxResult Info(string messageBoxText, string caption)
            => Show(messageBoxText, caption, MessageBoxButton.OK, "ℹ", InfoBrush, MessageBoxResult.OK);

        public static MessageBoxResult Success(string messageBoxText, string caption)
            => Show(messageBoxText, caption, MessageBoxButton.OK, "✔", SuccessBrush, MessageBoxResult.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            var (glyph, brush) = icon switch
            {
                MessageBoxImage.Error => ("✖", ErrorBrush),
                MessageBoxImage.Warning => ("⚠", WarningBrush),
                MessageBoxImage.Information => ("ℹ", InfoBrush),
                MessageBoxImage.Question => ("?", InfoBrush),
                _ => (null, null),
            };
            return Show(messageBoxText, caption, button, glyph, brush, defaultResult);
        }

        private static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, string glyph, Brush glyphBrush, MessageBoxResult defaultResult)
        {
            var result = defaultResult;

            var window = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 320,
                MaxWidth = 640,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };

            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var body = new DockPanel { Margin = new Thickness(20) };

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 20, 0, 0),
            };
            foreach (var buttonResult in ButtonResults(button))
            {
                var buttonControl = new Button
                {
                    Content = Caption(buttonResult),
                    MinWidth = 88,
                    Padding = new Thickness(12, 4, 12, 4),
                    Margin = new Thickness(8, 0, 0, 0),
                    IsDefault = buttonResult == defaultResult,
                    IsCancel = buttonResult == MessageBoxResult.Cancel,
                };
                buttonControl.Click += (s, e) =>
                {
                    result = buttonResult;
                    window.Close();
                };
                buttons.Children.Add(buttonControl);
            }
            DockPanel.SetDock(buttons, Dock.Bottom);
            body.Children.Add(buttons);

            if (glyph != null)
            {
                var icon = new TextBlock
                {
                    Text = glyph,
                    FontSize = 28,
                    Foreground = glyphBrush,
                    Margin = new Thickness(0, 0, 16, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                };
                DockPanel.SetDock(icon, Dock.Left);
                body.Children.Add(icon);
            }

            body.Children.Add(new TextBlock
            {
                Text = messageBoxText,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
            });

            window.Content = body;
            window.ShowDialog();

            return result;
        }

        private static MessageBoxResult[] ButtonResults(MessageBoxButton button) => button switch
        {
            MessageBoxButton.OKCancel => [MessageBoxResult.OK, MessageBoxResult.Cancel],
            MessageBoxButton.YesNo => [MessageBoxResult.Yes, MessageBoxResult.No],
            MessageBoxButton.YesNoCancel => [MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel],
            _ => [MessageBoxResult.OK],
        };

        private static string Caption(MessageBoxResult buttonResult)
        {
            // Only "es" is told apart here, and any other language gives English captions, while
            // HandyControl has button captions for more languages.
            bool spanish = ConfigHelper.Instance.Lang == "es";
            return buttonResult switch
            {
                MessageBoxResult.Yes => spanish ? "Sí" : "Yes",
                MessageBoxResult.No => "No",
                MessageBoxResult.Cancel => spanish ? "Cancelar" : "Cancel",
                _ => spanish ? "Aceptar" : "OK",
            };
        }
    }
}
