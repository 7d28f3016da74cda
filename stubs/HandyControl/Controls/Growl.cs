// Stand-in for HandyControl (not served by any registry here): short notices shown in a panel of the window.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    /// <summary>
    /// Shows notices in the panel marked with GrowlParent="True"; each one goes away after a few
    /// seconds or when clicked. Without such a panel no notice is shown.
    /// </summary>
    public static class Growl
    {
        private static readonly TimeSpan NoticeDuration = TimeSpan.FromSeconds(6);

        private static Panel growlPanel;

        public static readonly DependencyProperty GrowlParentProperty = DependencyProperty.RegisterAttached(
            "GrowlParent",
            typeof(bool),
            typeof(Growl),
            new PropertyMetadata(false, OnGrowlParentChanged));

        public static bool GetGrowlParent(DependencyObject element) => (bool)element.GetValue(GrowlParentProperty);

        public static void SetGrowlParent(DependencyObject element, bool value) => element.SetValue(GrowlParentProperty, value);

        private static void OnGrowlParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Panel panel) return;

            if ((bool)e.NewValue)
                growlPanel = panel;
            else if (growlPanel == panel)
                growlPanel = null;
        }

        /// <summary>
        /// Shows a success notice. The token names a panel in HandyControl; this stand-in has only
        /// the GrowlParent panel, which serves every token.
        /// </summary>
        public static void Success(string message, string token)
        {
            var panel = growlPanel;
            if (panel is null) return;

            var notice = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x2E, 0x7D, 0x32)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 8),
                MaxWidth = 320,
                Child = new TextBlock
                {
                    Text = "✔  " + message,
                    Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap,
                },
            };

            var timer = new DispatcherTimer { Interval = NoticeDuration };
            void Close()
            {
                timer.Stop();
                panel.Children.Remove(notice);
            }
            timer.Tick += (s, e) => Close();
            notice.MouseLeftButtonUp += (s, e) => Close();

            panel.Children.Insert(0, notice);
            timer.Start();
        }
    }
}
