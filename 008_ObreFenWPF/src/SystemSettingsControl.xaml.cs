/*
 * Keeps the slot settings tab control from resting on a hidden tab. When the selection, the bound
 * slot or a tab's visibility changes, a selection on a tab that is not visible moves back to the
 * first tab, or to the first visible one after a slot change.
 */
using ObreFen.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for SystemSettingsControl.xaml
/// </summary>
public partial class SystemSettingsControl : UserControl
{
    public SystemSettingsControl()
    {
        InitializeComponent();
    }

    private void SelectedSlotChanged(object sender, SelectionChangedEventArgs e)
    {
        var tabItem = (SlotTabs.SelectedItem as TabItem);
        if (tabItem != null && tabItem.Visibility != Visibility.Visible)
            SlotTabs.SelectedIndex = 0;
    }

    private void TabControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Only a SlotViewModel context triggers the check; null or any other value leaves the
        // selection as it is.
        if (e.NewValue is not SlotViewModel newSlot)
            return;

        if ((this.SlotTabs.SelectedItem == null)
            || !(this.SlotTabs.SelectedItem as TabItem).IsVisible)
        {
            SelectFirstVisible();
        }
    }

    private void SelectFirstVisible()
    {
        foreach (UIElement item in SlotTabs.Items)
        {
            if (item.IsVisible)
            {
                SlotTabs.SelectedItem = item;
                return;
            }
        }
        // Reached when no tab is visible, so the first tab is chosen anyway.
        SlotTabs.SelectedIndex = 0;
    }

    private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        bool isVisible = (bool)e.NewValue;
        // Hiding the selected tab resets the selection to the first tab; other tabs leave it as
        // it is.
        if (!isVisible && SlotTabs.SelectedItem == sender)
            SlotTabs.SelectedIndex = 0;
    }
}
