/*
 * An Expander whose template must supply a PART_ContentWrapper element. Expanding shows that
 * element at once, but collapsing leaves it visible until CollapseCompleteCommand runs and sets it
 * Collapsed. OnApplyTemplate fills the wrapper field, so the handlers below need the template
 * applied first.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velvelio.Windows.Views.Controls ;

[TemplatePart(Name = "PART_ContentWrapper", Type = typeof(FrameworkElement))]
public partial class CardExpander : Expander  {

    private FrameworkElement contentWrapper = null!;

    public IRelayCommand CollapseCompleteCommand { get; }

    public CardExpander() {
        InitializeComponent();
        // Nothing in this class executes the command, so hiding the content waits on whoever
        // invokes it.
        CollapseCompleteCommand = new RelayCommand(CollapseComplete);
    }

    public override void OnApplyTemplate() {
        base.OnApplyTemplate();

        contentWrapper = (GetTemplateChild("PART_ContentWrapper") as FrameworkElement)!;
        if(contentWrapper == null) {
            throw new InvalidOperationException("PART_ContentWrapper is not found in the template.");
        }
    }

    private void CollapseComplete() {
        contentWrapper.Visibility = Visibility.Collapsed;
    }

    protected override void OnExpanded() {
        base.OnExpanded();
        // This undoes CollapseComplete, so the content reappears on every expand.
        contentWrapper.Visibility = Visibility.Visible;
    }

    protected override void OnCollapsed() {
        base.OnCollapsed();
    }

    private void CollapseIcon_MouseUp(object sender, MouseButtonEventArgs e) {
        // Flipping IsExpanded makes the Expander base class call OnExpanded or OnCollapsed.
        IsExpanded = !IsExpanded;
    }
}
