/*
 * A range picker built from two overlaid sliders that share the Minimum and Maximum bounds and
 * bind two-way to LowerValue and UpperValue. Each value change runs a callback that pushes the
 * other value so that lower never exceeds upper, then moves and resizes the Track border to span
 * the two thumbs. Releasing a thumb raises RangeChanged and then LowerLimitChanged or
 * UpperLimitChanged, so listeners can act once per drag instead of on every value change. The
 * Loaded handler repeats both clamps, so the track is drawn after the sliders have a real width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF.CustomControls
{
    /// <summary>
    /// Interaction logic for RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        /// <summary>
        /// Bubbles from the control and is raised on each thumb release, before the event for the
        /// released side.
        /// </summary>
        public static readonly RoutedEvent RangeChangedEvent = EventManager.RegisterRoutedEvent("RangeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        public event RoutedEventHandler RangeChanged
        {
            add { AddHandler(RangeChangedEvent, value); }
            remove { RemoveHandler(RangeChangedEvent, value); }
        }

        public static readonly RoutedEvent LowerLimitChangedEvent = EventManager.RegisterRoutedEvent("LowerLimitChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        public event RoutedEventHandler LowerLimitChanged
        {
            add { AddHandler(LowerLimitChangedEvent, value); }
            remove { RemoveHandler(LowerLimitChangedEvent, value); }
        }

        public static readonly RoutedEvent UpperLimitChangedEvent = EventManager.RegisterRoutedEvent("UpperLimitChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        public event RoutedEventHandler UpperLimitChanged
        {
            add { AddHandler(UpperLimitChangedEvent, value); }
            remove { RemoveHandler(UpperLimitChangedEvent, value); }
        }

        private void RaiseRangeChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(RangeSlider.RangeChangedEvent);
            RaiseEvent(args);
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider),
           new UIPropertyMetadata((double)0));

        /// <summary>
        /// A change runs LowerChangedCallBack, which may also raise UpperValue.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(0d, LowerChangedCallBack));

        /// <summary>
        /// A change runs UpperChangedCallBack, which may also lower LowerValue.
        /// </summary>
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata(0d, UpperChangedCallBack));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider),
            new UIPropertyMetadata((double)1));

        public double Minimum
        {
            get { return (double)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        public double Maximum
        {
            get { return (double)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        public RangeSlider()
        {
            this.InitializeComponent();

            // Templates are applied up front so that FindName can locate the "ThumbCircle" element
            // during construction; if a template has no such element, only the handlers wired in
            // the XAML take effect.
            this.LowerSlider.ApplyTemplate();
            this.UpperSlider.ApplyTemplate();

            FrameworkElement ThumbLower = this.LowerSlider.Template.FindName("ThumbCircle", this.LowerSlider) as FrameworkElement;
            if (ThumbLower != null)
            {
                ThumbLower.MouseLeftButtonUp += new MouseButtonEventHandler(ThumbLower_MouseLeftButtonUp);
            }
            FrameworkElement ThumbUpper = this.UpperSlider.Template.FindName("ThumbCircle", this.UpperSlider) as FrameworkElement;
            if (ThumbUpper != null)
            {
                ThumbUpper.MouseLeftButtonUp += new MouseButtonEventHandler(ThumbUpper_MouseLeftButtonUp);
            }
            // ActualWidth is still zero at construction, so the track is laid out again once the
            // control has loaded.
            this.Loaded += new RoutedEventHandler(RangeSlider_Loaded);

        }

        void ThumbLower_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseRangeChangedEvent();
            RoutedEventArgs args = new RoutedEventArgs(RangeSlider.LowerLimitChangedEvent);
            RaiseEvent(args);
        }

        void ThumbUpper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseRangeChangedEvent();
            RoutedEventArgs args = new RoutedEventArgs(RangeSlider.UpperLimitChangedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Converts values to pixels against the upper slider's width; for example, width 200,
        /// Maximum 100, lower 20 and upper 60 give a left margin of 40 and a width of 120 - 40 + 10
        /// = 90.
        /// </summary>
        private void SetTrack(double lower, double upper)
        {
            double trackWidth = this.UpperSlider.ActualWidth;
            double lowerMargin = lower * trackWidth / this.Maximum;
            double trackUpperWidth = upper * trackWidth / this.Maximum - lowerMargin + 10;

            this.Track.Margin = new Thickness(lowerMargin, 0, 0, 0);
            this.Track.Width = trackUpperWidth;
        }

        private static void LowerChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            LowerChanged((RangeSlider)property);
        }

        private static void UpperChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            UpperChanged((RangeSlider)property);
        }

        /// <summary>
        /// If lower is dragged past upper, upper is pushed up to match; for example, lower 70 and
        /// upper 60 set upper to 70. That set runs UpperChanged, whose Min changes nothing, so the
        /// calls stop there.
        /// </summary>
        private static void LowerChanged(RangeSlider rangeSlider)
        {
            rangeSlider.UpperValue = Math.Max(rangeSlider.UpperValue, rangeSlider.LowerValue);
            rangeSlider.SetTrack(rangeSlider.LowerValue, rangeSlider.UpperValue);
        }

        /// <summary>
        /// Mirrors LowerChanged: an upper value set below lower pulls lower down to it, and the
        /// track is redrawn either way.
        /// </summary>
        private static void UpperChanged(RangeSlider rangeSlider)
        {
            rangeSlider.LowerValue = Math.Min(rangeSlider.UpperValue, rangeSlider.LowerValue);
            rangeSlider.SetTrack(rangeSlider.LowerValue, rangeSlider.UpperValue);
        }

        /// <summary>
        /// Runs both clamps on the values that were bound before load and draws the track at its
        /// real width.
        /// </summary>
        void RangeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            RangeSlider.LowerChanged(sender as RangeSlider);
            RangeSlider.UpperChanged(sender as RangeSlider);
        }
    }
}
