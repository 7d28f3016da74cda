/*
 * Moves keyboard focus on to the next control once an item is picked from a combo box whose list
 * is open. The dropdown handlers share one field naming the open combo box, and the selection
 * handler reads it.
 */
#nullable disable
using System;
using HandyControl.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Velvelio.Windows.Views.NewSale;

/// <summary>
/// Interaction logic for ClientInfoView.xaml
/// </summary>
public partial class ClientInfoView : UserControl
{
	private ComboBox currentlyOpenedComboBox;

	public ClientInfoView()
	{
		InitializeComponent();
	}

	private void ComboBox_DropDownOpened(object sender, EventArgs e)
	{
		currentlyOpenedComboBox = (ComboBox)sender;
	}

	private void ComboBox_DropDownClosed(object sender, EventArgs e)
	{
		if (currentlyOpenedComboBox == (ComboBox)sender)
		{
			currentlyOpenedComboBox = null;
		}
	}

	private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		ComboBox comboBox = (ComboBox)sender;
		// The check passes only for the combo box whose list is open, so selection changes made
		// while the list is shut leave focus where it is.
		if (!(currentlyOpenedComboBox != comboBox))
		{
			comboBox.Focus();
			comboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}
	}

	public void FocusClientNameTextBox()
	{
		clientNameTextBox.FocusForReal();
	}
}
