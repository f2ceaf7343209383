/*
 * Stands in for LiveCharts 0.9 and LiveCharts.Wpf: series and value collections, the cartesian
 * mapper, the tooltip contract, and a CartesianChart that draws its line series (area, line,
 * point geometries, data labels through DataLabelsTemplate, axis labels) and shows its
 * DataTooltip over the point under the mouse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;

namespace LiveCharts
{
    public interface IChartValues : IList, INotifyCollectionChanged { }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> items) : base(items) { }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView> { }

    public enum TooltipSelectionMode { Auto, OnlySender, SharedXValues, SharedYValues }

    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public object Instance { get; set; }
    }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        IChartValues Values { get; set; }
        object Configuration { get; set; }
        event Action Changed;
    }
}

namespace LiveCharts.Configurations
{
    public interface IPointMapper
    {
        ChartPoint Map(object instance, int index);
    }

    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, int, double> _y = (item, index) => index;

        /// <summary>
        /// Unlike the LiveCharts mapper, this one has no X selector, so every point's X is its
        /// index in the values.
        /// </summary>
        public CartesianMapper<T> Y(Func<T, double> selector) { _y = (item, index) => selector(item); return this; }

        public ChartPoint Map(object instance, int index) =>
            new ChartPoint { X = index, Y = _y((T)instance, index), Instance = instance };
    }
}

namespace LiveCharts.Wpf
{
    public static class DefaultGeometries
    {
        public static readonly Geometry Circle = new EllipseGeometry(new Point(0.5, 0.5), 0.5, 0.5);
    }

    public class DataPointViewModel
    {
        public ChartPoint ChartPoint { get; set; }
    }

    public class DataLabelViewModel
    {
        public string FormattedText { get; set; }
        public object Instance { get; set; }
    }

    public class TooltipData
    {
        public List<DataPointViewModel> Points { get; set; }
    }

    public interface IChartTooltip : System.ComponentModel.INotifyPropertyChanged
    {
        TooltipData Data { get; set; }
        TooltipSelectionMode? SelectionMode { get; set; }
    }

    public class LineSeries : ISeriesView
    {
        private IChartValues _values;

        public event Action Changed;

        public IChartValues Values
        {
            get => _values;
            set
            {
                if (_values != null) _values.CollectionChanged -= OnValuesChanged;
                _values = value;
                if (_values != null) _values.CollectionChanged += OnValuesChanged;
                Changed?.Invoke();
            }
        }

        public object Configuration { get; set; }
        public Geometry PointGeometry { get; set; } = DefaultGeometries.Circle;
        public double PointGeometrySize { get; set; } = 8;
        /// <summary>
        /// Left null, no area is drawn under the line. LiveCharts instead gives a line series a
        /// default fill, and it takes the default stroke from its series colour palette rather than
        /// one fixed colour.
        /// </summary>
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; } = Brushes.SteelBlue;
        public Brush PointForeground { get; set; }
        public Brush Foreground { get; set; } = Brushes.Black;
        /// <summary>
        /// Stored but never read: segments are always straight here, while LiveCharts bends the
        /// line by this value.
        /// </summary>
        public double LineSmoothness { get; set; }
        public double FontSize { get; set; } = 12;
        public bool DataLabels { get; set; }
        public DataTemplate DataLabelsTemplate { get; set; }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e) => Changed?.Invoke();

        internal List<ChartPoint> GetPoints()
        {
            var mapper = Configuration as IPointMapper;
            var points = new List<ChartPoint>();
            if (_values == null) return points;
            for (var i = 0; i < _values.Count; i++)
            {
                var item = _values[i];
                var point = mapper?.Map(item, i) ?? new ChartPoint { X = i, Y = Convert.ToDouble(item, CultureInfo.InvariantCulture), Instance = item };
                points.Add(point);
            }
            return points;
        }
    }

    public class Axis : Freezable
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public IList<string> Labels { get => (IList<string>)GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        public Func<double, string> LabelFormatter { get => (Func<double, string>)GetValue(LabelFormatterProperty); set => SetValue(LabelFormatterProperty, value); }

        protected override Freezable CreateInstanceCore() => new Axis();
    }

    public class AxesCollection : FreezableCollection<Axis> { }

    public class CartesianChart : Canvas
    {
        private const double AxisSpace = 40;
        private readonly ToolTip _tooltip = new ToolTip();

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(OnSeriesChanged));
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(OnChanged));
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(OnChanged));
        public static readonly DependencyProperty DataTooltipProperty = DependencyProperty.Register(nameof(DataTooltip), typeof(IChartTooltip), typeof(CartesianChart));

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
            ClipToBounds = true;
            SizeChanged += (s, e) => Redraw();
        }

        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public AxesCollection AxisX { get => (AxesCollection)GetValue(AxisXProperty); set => SetValue(AxisXProperty, value); }
        public AxesCollection AxisY { get => (AxesCollection)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }
        public IChartTooltip DataTooltip { get => (IChartTooltip)GetValue(DataTooltipProperty); set => SetValue(DataTooltipProperty, value); }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((CartesianChart)d).Redraw();

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            if (e.OldValue is SeriesCollection oldSeries)
            {
                oldSeries.CollectionChanged -= chart.OnSeriesCollectionChanged;
                foreach (var s in oldSeries) s.Changed -= chart.Redraw;
            }
            if (e.NewValue is SeriesCollection newSeries)
            {
                newSeries.CollectionChanged += chart.OnSeriesCollectionChanged;
                foreach (var s in newSeries) s.Changed += chart.Redraw;
            }
            chart.Redraw();
        }

        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ISeriesView s in e.OldItems ?? new ISeriesView[0]) s.Changed -= Redraw;
            foreach (ISeriesView s in e.NewItems ?? new ISeriesView[0]) s.Changed += Redraw;
            Redraw();
        }

        private void Redraw()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Redraw));
                return;
            }
            // The chart is rebuilt in full on each change with no animation, unlike LiveCharts,
            // which animates points to their new places.
            Children.Clear();
            var series = (Series ?? new SeriesCollection()).OfType<LineSeries>().Select(s => (Series: s, Points: s.GetPoints())).ToList();
            var all = series.SelectMany(s => s.Points).ToList();
            if (all.Count == 0 || ActualWidth <= AxisSpace || ActualHeight <= AxisSpace) return;

            double minX = all.Min(p => p.X), maxX = Math.Max(all.Max(p => p.X), minX + 1);
            double minY = Math.Min(0, all.Min(p => p.Y)), maxY = Math.Max(all.Max(p => p.Y), minY + 1);
            double width = ActualWidth - 2 * AxisSpace, height = ActualHeight - 2 * AxisSpace;
            Point ToScreen(ChartPoint p) => new Point(AxisSpace + (p.X - minX) / (maxX - minX) * width, AxisSpace + (maxY - p.Y) / (maxY - minY) * height);

            DrawAxisLabels(minX, maxX, minY, maxY, width, height);
            foreach (var (line, points) in series)
            {
                var screen = points.Select(ToScreen).ToList();
                var bottom = AxisSpace + height;
                if (line.Fill != null)
                    Children.Add(new System.Windows.Shapes.Polygon { Fill = line.Fill, Points = new PointCollection(new[] { new Point(screen[0].X, bottom) }.Concat(screen).Concat(new[] { new Point(screen[screen.Count - 1].X, bottom) })) });
                Children.Add(new System.Windows.Shapes.Polyline { Stroke = line.Stroke, StrokeThickness = 2, Points = new PointCollection(screen) });
                for (var i = 0; i < points.Count; i++)
                    AddPoint(line, points[i], screen[i]);
            }
        }

        private void AddPoint(LineSeries line, ChartPoint point, Point at)
        {
            var size = line.PointGeometrySize;
            var shape = new System.Windows.Shapes.Path { Data = line.PointGeometry, Stretch = Stretch.Fill, Width = size, Height = size, Fill = line.PointForeground ?? line.Stroke, Stroke = line.Stroke };
            SetLeft(shape, at.X - size / 2);
            SetTop(shape, at.Y - size / 2);
            shape.MouseEnter += (s, e) => ShowTooltip(shape, point);
            shape.MouseLeave += (s, e) => _tooltip.IsOpen = false;
            Children.Add(shape);
            if (!line.DataLabels) return;
            var label = new DataLabelViewModel { FormattedText = point.Y.ToString(CultureInfo.CurrentCulture), Instance = point.Instance };
            var presenter = new ContentPresenter { Content = label, ContentTemplate = line.DataLabelsTemplate };
            if (line.DataLabelsTemplate == null)
                presenter.Content = new TextBlock { Text = label.FormattedText, Foreground = line.Foreground, FontSize = line.FontSize };
            SetLeft(presenter, at.X + size / 2);
            SetTop(presenter, at.Y - size / 2 - line.FontSize * 1.5);
            Children.Add(presenter);
        }

        private void ShowTooltip(UIElement target, ChartPoint point)
        {
            var tooltip = DataTooltip;
            // With no DataTooltip set, nothing is shown, whereas LiveCharts falls back to its
            // default tooltip.
            if (tooltip == null) return;
            // Only the hovered point is passed, and SelectionMode is neither set nor read.
            // LiveCharts can list the points of every series that share the hovered X value.
            tooltip.Data = new TooltipData { Points = new List<DataPointViewModel> { new DataPointViewModel { ChartPoint = point } } };
            _tooltip.Content = tooltip;
            _tooltip.PlacementTarget = target;
            _tooltip.IsOpen = true;
        }

        private void DrawAxisLabels(double minX, double maxX, double minY, double maxY, double width, double height)
        {
            // Only the first axis on each side is read, while LiveCharts draws every axis in AxisX
            // and AxisY.
            var labels = AxisX?.FirstOrDefault()?.Labels;
            if (labels != null)
                for (var i = (int)Math.Ceiling(minX); i <= maxX && i < labels.Count; i++)
                    AddText(labels[i], AxisSpace + (i - minX) / (maxX - minX) * width, AxisSpace + height + 4);
            var formatter = AxisY?.FirstOrDefault()?.LabelFormatter ?? (v => v.ToString("0.##", CultureInfo.CurrentCulture));
            for (var i = 0; i <= 4; i++)
                AddText(formatter(minY + (maxY - minY) * i / 4), 0, AxisSpace + height - height * i / 4 - 8);
        }

        private void AddText(string text, double left, double top)
        {
            var block = new TextBlock { Text = text };
            SetLeft(block, left);
            SetTop(block, top);
            Children.Add(block);
        }
    }
}
