/*
 * Shows cash register details whose view model is refreshed once a second by a UI-thread timer. It
 * prints that view model through a separate page view, laid out to the imageable area of A4 paper
 * on the chosen printer.
 */
using Velvelio.App.ViewModels.CashReport;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.CashReport;

public partial class CashRegisterDetailsView : UserControl
{
    /// <summary>
    /// Starts a one-second DispatcherTimer that ticks on the UI thread while the control is
    /// loaded; each tick refreshes whatever view model is the current DataContext.
    /// </summary>
    public CashRegisterDetailsView()
    {
        InitializeComponent();

        var timer = new System.Windows.Threading.DispatcherTimer();
        timer.Tick += DispatcherTimer_Tick;
        timer.Interval = new TimeSpan(0, 0, 1);
        timer.Start();
        // Restarting on Loaded resumes ticking after an Unloaded stop, so the control can be
        // removed and re-added and still refresh.
        Loaded += (_, _) => timer.Start();
        Unloaded += (_, _) => timer.Stop();
    }

    public BaseDetailsViewModel? ViewModel => DataContext as BaseDetailsViewModel;
    private void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        ViewModel?.Tick();
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new PrintDialog();
        dialog.PrintTicket.PageMediaSize = new System.Printing.PageMediaSize(System.Printing.PageMediaSizeName.ISOA4);
        dialog.PrintTicket.PageBorderless = System.Printing.PageBorderless.None;
        if (dialog.ShowDialog() is true)
        {
            PrintPageView printView = new()
            {
                DataContext = ViewModel
            };
            // The print view is never placed in a window, so it has no size until UpdateSize
            // measures and arranges it.
            UpdateSize(printView, dialog);
            dialog.PrintVisual(printView, ViewModel.Title);
        }
    }

    private static void UpdateSize(UIElement uiElement, PrintDialog printDialog)
    {
        // The query passes this ticket, so the imageable area reflects the A4, non-borderless
        // settings and any changes made in the dialog.
        var capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

        var size = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
        uiElement.Measure(size);

        var origin = new Point(capabilities.PageImageableArea.OriginWidth,
            capabilities.PageImageableArea.OriginHeight);
        uiElement.Arrange(new Rect(origin, size));
        // Forces the pending layout passes to finish now, before PrintVisual renders the element.
        uiElement.UpdateLayout();
    }
}
