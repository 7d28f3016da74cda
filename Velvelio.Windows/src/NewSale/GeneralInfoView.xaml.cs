/*
 * On load, moves keyboard focus to the reference text box and sets the caret to the start of its
 * text, but only when the focus call succeeds.
 */
using System.Windows;
using System.Windows.Controls;

namespace Velvelio.Windows.Views.NewSale;

/// <summary>
/// Interaction logic for GeneralInfoView.xaml
/// </summary>
public partial class GeneralInfoView : UserControl
{
    public GeneralInfoView()
    {
        InitializeComponent();

        Loaded += SaleGeneralInfoView_Loaded;
    }

    private void SaleGeneralInfoView_Loaded(object sender, RoutedEventArgs e)
    {
        if (referenceTextBox.Focus())
        {
            referenceTextBox.CaretIndex = 0;
        }
    }
}
