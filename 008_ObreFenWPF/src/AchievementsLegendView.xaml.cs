/*
 * Code-behind for a user control that loads its XAML layout; the second constructor also sets a
 * supplied object as the DataContext.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for AchievementsLegendView.xaml
    /// </summary>
    public partial class AchievementsLegendView : UserControl
    {
        public AchievementsLegendView()
        {
            InitializeComponent();
        }

        public AchievementsLegendView(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
