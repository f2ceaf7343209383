/*
 * Code-behind for a user control with no logic of its own; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Логика взаимодействия для StatisticControl.xaml
    /// </summary>
    public partial class StatisticControl : UserControl
    {
        public StatisticControl()
        {
            InitializeComponent();
        }
    }
}
