/*
 * The big screen window that shows the running game (ScreenStreamViewModel).
 */
using System.Windows;

namespace ObreFen.WPF
{
    public partial class ScreenStreamWindow : Window
    {
        public ScreenStreamWindow()
        {
            InitializeComponent();
        }
    }
}
