/*
 * Code-behind for a details view that moves keyboard focus into the notes text box, with the caret
 * at the end of its text, whenever the element raising the visibility event becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Velvelio.Windows.Views.Details {
    /// <summary>
    /// Interaction logic for TransactionDetailsView.xaml
    /// </summary>
    public partial class TransactionDetailsView : UserControl {
        public TransactionDetailsView() {
            InitializeComponent();
        }

        private void FormDescription_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (((UIElement)sender).Visibility == Visibility.Visible) {
                // The focus change is queued at Render priority so it runs after the visibility
                // change has been processed. The Visible check above skips the event raised when
                // the element is hidden.
                this.Dispatcher.BeginInvoke(() => {
                    textBoxNotes.Focus();
                    Keyboard.Focus(textBoxNotes);
                    // A caret at Text.Length makes typing append to the existing notes, and for
                    // empty text the index is 0.
                    textBoxNotes.CaretIndex = textBoxNotes.Text.Length;
                }, DispatcherPriority.Render);
            }
        }
    }
}
