/*
 * A ring that fills clockwise with Value (0 to 100). While IsIndeterminate is set, a quarter arc
 * spins instead, as a busy indicator.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ObreFen.WPF
{
    public class CircularProgressBar : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double),
            typeof(CircularProgressBar), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to true, so a new bar spins until IsIndeterminate is set to false.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(nameof(IsIndeterminate), typeof(bool),
            typeof(CircularProgressBar), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsIndeterminateChanged));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush),
            typeof(CircularProgressBar), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Spinning rotates the whole element through this transform rather than redrawing the arc.
        /// </summary>
        private readonly RotateTransform _rotation = new RotateTransform();

        public CircularProgressBar()
        {
            // At the default 40 by 40 size, OnRender draws a stroke 4 thick on a radius of 18.
            Width = Height = 40;
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
            // Spin also runs on Loaded because the change callback does not fire for the default
            // value of true.
            Loaded += (s, e) => Spin();
        }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

        private static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((CircularProgressBar)d).Spin();

        private void Spin()
        {
            // Passing null to BeginAnimation removes the running animation, and the angle returns
            // to its base value of 0.
            var animation = IsIndeterminate ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            _rotation.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The stroke is a tenth of the smaller side, at least 2. Half the stroke is taken off
            // the radius so the line stays inside the element.
            var thickness = Math.Max(2, Math.Min(ActualWidth, ActualHeight) / 10);
            var radius = Math.Min(ActualWidth, ActualHeight) / 2 - thickness / 2;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var pen = new Pen(Foreground, thickness);
            // A faint white track with alpha 60 of 255 is drawn under the arc.
            drawingContext.DrawEllipse(null, new Pen(new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)), thickness), center, radius, radius);
            // Value is clamped to 0 through 100, so 75 gives 0.75 and 150 gives 1. Indeterminate
            // mode always draws a quarter arc.
            var fraction = IsIndeterminate ? 0.25 : Math.Max(0, Math.Min(100, Value)) / 100;
            // A full ring is drawn as an ellipse, because an arc whose end point equals its start
            // point draws nothing.
            if (fraction >= 1)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
                return;
            }
            var angle = fraction * 2 * Math.PI;
            var start = new Point(center.X, center.Y - radius);
            // Angles run clockwise from 12 o'clock. For 0.25 at 40 by 40 (centre 20,20, radius 18)
            // the end is (38,20), the 3 o'clock point.
            var end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            // The large-arc flag is set past half a turn so the arc takes the long way round. At a
            // Value of 0 the start and end coincide and only the track shows.
            var figure = new PathFigure(start, new[] { new ArcSegment(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true) }, false);
            drawingContext.DrawGeometry(null, pen, new PathGeometry(new[] { figure }));
        }
    }
}
