/*
 * A LiveCharts tooltip whose XAML binds to the control itself. The chart assigns Data for the
 * hovered point, and the setter raises PropertyChanged so the bound text refreshes. SelectionMode
 * is a plain property with no change notice.
 */
using System.ComponentModel;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Wpf;

namespace ObreFen.WPF
{
    /// <summary>
    /// Логика взаимодействия для FiscalStatsItemTooltipControl.xaml
    /// </summary>
    public partial class FiscalStatsItemTooltipControl : UserControl, IChartTooltip, INotifyPropertyChanged
    {
        private TooltipData _data;

        public event PropertyChangedEventHandler PropertyChanged;

        public FiscalStatsItemTooltipControl()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read Data directly instead of whatever DataContext a
            // parent would pass down.
            DataContext = this;
        }

        public TooltipData Data
        {
            get { return _data;}
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        public TooltipSelectionMode? SelectionMode { get; set; }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
