/*
 * Stores the adorner layer found above MainGrid in a static field for other code to use; each new
 * instance overwrites it.
 */
using ObreFen.WPF.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace ObreFen.WPF.View.Controls
{
    public partial class MainContentControl : UserControl
    {
        public static AdornerLayer DefaultAdornerLayer;

        public MainContentControl()
        {
            InitializeComponent();
            DefaultAdornerLayer = AdornerLayer.GetAdornerLayer(MainGrid);
        }
    }
}
