/*
 * Declares a user control whose Minimum, Maximum, Value and TitledRange are WPF dependency
 * properties, so they can be bound and styled from XAML. Each CLR property only forwards to
 * GetValue or SetValue on its registered dependency property. The defaults are Minimum 0, Maximum
 * 1, Value 0 and TitledRange null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for LogLevelsControl.xaml
    /// </summary>
    public partial class LogLevelsControl : UserControl
    {
        #region .ctor

        public LogLevelsControl()
        {
            // Loads the control's XAML; this must run before any named element from that XAML is
            // used.
            InitializeComponent();
        }

        #endregion



        public static readonly DependencyProperty MinimumProperty =
                DependencyProperty.Register("Minimum", typeof(double), typeof(LogLevelsControl),
                    new UIPropertyMetadata((double)0));

        /// <summary>
        /// Value is the only property registered with a change callback, which WPF invokes whenever
        /// the value of Value changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                typeof(double),
                typeof(LogLevelsControl),
                new FrameworkPropertyMetadata((double)0, ChangedCallBack));


        /// <summary>
        /// Holds pairs of a key object and its display title, and has no default list.
        /// </summary>
        public static readonly DependencyProperty TitledRangeProperty =
            DependencyProperty.Register("TitledRange",
                typeof(IList<KeyValuePair<object, string>>), typeof(LogLevelsControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaximumProperty =
                DependencyProperty.Register("Maximum", typeof(double), typeof(LogLevelsControl),
                    new UIPropertyMetadata((double)1));



        private static void ChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        #region Public Properties

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public IList<KeyValuePair<object, string>> TitledRange
        {
            get { return (IList<KeyValuePair<object, string>>)GetValue(TitledRangeProperty); }
            set { SetValue(TitledRangeProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        #endregion
    }
}
