/*
 * Extension helpers for keyboard focus and mouse-wheel routing in WPF. Focus changes are queued on
 * the dispatcher at Input priority, so they run after work already pending there. After focusing,
 * the caret is moved to the end of a focused TextBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System;

namespace Velvelio.Windows
{
    public static class FrameworkElementExtensions
    {
        public static void FocusFirstElement(this FrameworkElement element)
        {
            if (!element.IsLoaded)
            {
                // An element that is not loaded yet cannot take focus, so the focus is deferred to
                // its Loaded event.
                element.Loaded += delegate (object sender, RoutedEventArgs e)
                {
                    FocusFirstChild(sender as FrameworkElement);
                };
            }
            else
            {
                FocusFirstChild(element);
            }
        }

        public static void FocusForReal(this FrameworkElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate
            {
                element.Focus();
                Keyboard.Focus(element);
                if (Keyboard.FocusedElement is TextBox textBox)
                {
                    textBox.SelectionStart = textBox.Text.Length;
                }
            }));
        }

        /// <summary>
        /// Marks the wheel event handled and raises a copy on the parent, so an outer scroll
        /// container still scrolls. The sender must be a Control, or the cast throws.
        /// </summary>
        public static void PreventDataGridFromCapturingMouseWheelEvents(this object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender
                };
                (((Control)sender).Parent as UIElement)?.RaiseEvent(eventArg);
            }
        }

        internal static void FocusFirstChild(FrameworkElement sender)
        {
            sender.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate
            {
                // Moves focus to the first focusable element inside the sender.
                sender.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                if (Keyboard.FocusedElement is TextBox textBox)
                {
                    textBox.SelectionStart = textBox.Text.Length;
                }
            }));
        }
    }
}
