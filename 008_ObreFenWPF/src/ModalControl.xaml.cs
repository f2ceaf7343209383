/*
 * On load, hands this control's embedded WebBrowser to a ModalViewModel DataContext so the view
 * model can drive the authorization browser.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class ModalControl : UserControl
    {
        public ModalControl()
        {
            InitializeComponent();

            this.Loaded += (s, e) =>
            {
                var vm = DataContext as ModalViewModel;
                if (vm != null)
                {
                    vm.WebBrowser = wbMainBrowser;
                }
            };
        }
    }
}
