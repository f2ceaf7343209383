/*
 * Draws lines along a Grid's row and column boundaries on top of its normal rendering, using the
 * brush and thickness set on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObreFen.WPF
{
 public class BorderGrid : Grid
    {
        /// <summary>
        /// These are plain properties, so changing them after layout does not by itself cause a
        /// redraw.
        /// </summary>
        public bool ShowBorders { get; set; } = true;
        public double BorderThickness { get; set; } = 1.0;
        public Brush BorderBrush { get; set; } = Brushes.Black;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowBorders)
            {
                DrawBorders(dc);
            }
        }

        private void DrawBorders(DrawingContext dc)
        {
            double x = 0;
            double y = 0;

            Pen pen = new Pen(BorderBrush, BorderThickness);
            // A frozen pen cannot change, so WPF need not track it for changes.
            pen.Freeze();

            // Each row gets a line at its top edge; with rows of 20 and 30, lines fall at y 0 and
            // 20.
            foreach (var rowDefinition in RowDefinitions)
            {
                dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));
                y += rowDefinition.ActualHeight;
            }

            // Closes the bottom edge, at y 50 in that example; with no rows only this line at y 0
            // is drawn.
            dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));

            foreach (var columnDefinition in ColumnDefinitions)
            {
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
                x += columnDefinition.ActualWidth;
            }

            // Closes the right edge after all column widths are summed.
            dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
        }
    }
}
