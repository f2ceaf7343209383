/*
 * Lets the Return key on the list's button add an e-mail by calling AddEmail with a null argument
 * on the EditEmailsListViewModel taken from DataContext.
 */
using ObreFen.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for EditEmailsListControl.xaml
    /// </summary>
    public partial class EditEmailsListControl : UserControl
    {
        public EditEmailsListControl()
        {
            InitializeComponent();
        }

        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var vm = this.DataContext as EditEmailsListViewModel;
                vm.AddEmail(null);
            }
        }
    }
}
