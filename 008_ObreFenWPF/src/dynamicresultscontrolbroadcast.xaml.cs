/*
 * Code-behind for a results control. The constructor loads its XAML through InitializeComponent,
 * and two handlers are wired to an items control's layout-updated and source-updated events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ObreFen.Common;

namespace ObreFen.WPF
{
    /// <summary>
    ///     Interaction logic for DynamicResultsControlBroadcast.xaml
    /// </summary>
    public partial class DynamicResultsControlBroadcast
    {
        public DynamicResultsControlBroadcast()
        {
            InitializeComponent();
        }

        private void ItemsControl_LayoutUpdated(object sender, EventArgs e)
        {
        }
        private void ItemsControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
    }
}
