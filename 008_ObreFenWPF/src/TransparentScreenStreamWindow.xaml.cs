/*
 * The transparent overlay window for streaming the running game (ScreenStreamViewModel).
 */
using System.Windows;

namespace ObreFen.WPF
{
    public partial class TransparentScreenStreamWindow : Window
    {
        public TransparentScreenStreamWindow()
        {
            InitializeComponent();
        }
    }
}
