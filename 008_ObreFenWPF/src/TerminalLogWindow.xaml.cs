/*
 * The admin's window with the devices' terminal log (TerminalLogViewModel).
 */
using System.Windows;

namespace ObreFen.WPF
{
    public partial class TerminalLogWindow : Window
    {
        public TerminalLogWindow()
        {
            InitializeComponent();
        }
    }
}
