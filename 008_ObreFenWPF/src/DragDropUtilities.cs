/*
 * Helpers of DragAndDropItemsControlBehavior: the picture of the dragged item that follows the
 * pointer, hit testing for an item container, a containment check, and switching off WPF's
 * tablet support (which disturbs drag and drop on touch screens).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ObreFen.WPF.Structure;

namespace ObreFen.WPF.Utilities
{
    /// <summary>
    /// Draws a see-through copy of the first dragged item at the pointer, on the source's adorner
    /// layer. Dispose must be called when the drag ends, to unhook the window event and take the
    /// adorner off the layer.
    /// </summary>
    public class ItemsControlDraggableAdorner : Adorner, IDisposable
    {
        private readonly AdornerLayer _layer;
        private readonly Window _window;
        private readonly Rect _itemBounds;
        private readonly Brush _itemPicture;
        private Point _position;

        public ItemsControlDraggableAdorner(ItemsControl source, DragData data, List<UIElement> targets) : base(source)
        {
            // Keeps the picture under the pointer from becoming the element that drag and drop or
            // hit tests find.
            IsHitTestVisible = false;
            // Only the first item is pictured. If its container is not realized, _itemPicture
            // stays null and OnRender draws nothing.
            if (source.ItemContainerGenerator.ContainerFromItem(data.Data.First()) is FrameworkElement container)
            {
                _itemBounds = new Rect(container.RenderSize);
                // A VisualBrush follows the live container, so the picture shows its current look
                // at 70% opacity.
                _itemPicture = new VisualBrush(container) { Opacity = 0.7 };
            }
            // With no adorner layer above the source the layer is null. Then the adorner is
            // neither added here nor removed in Dispose.
            _layer = AdornerLayer.GetAdornerLayer(source);
            _layer?.Add(this);
            _window = Window.GetWindow(source);
            if (_window != null)
            {
                // The window's tunnelling PreviewDragOver fires for every drag-over inside the
                // window. The picture therefore follows the pointer outside the source control
                // too.
                _window.PreviewDragOver += OnDragOver;
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            _position = e.GetPosition(AdornedElement);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_itemPicture != null)
            {
                // The picture's top-left corner sits at the pointer, in the adorned source's
                // coordinates, at the container's own size.
                drawingContext.DrawRectangle(_itemPicture, null, new Rect(_position, _itemBounds.Size));
            }
        }

        public void Dispose()
        {
            if (_window != null)
            {
                _window.PreviewDragOver -= OnDragOver;
            }
            _layer?.Remove(this);
        }
    }

    public static class DragDropExtensions
    {
        /// <summary>
        /// The data item whose container (of type T) is under the point, or null.
        /// </summary>
        public static object GetObjectAtPoint<T>(this ItemsControl control, Point point) where T : DependencyObject
        {
            var element = control.InputHitTest(point) as DependencyObject;
            // InputHitTest gives the deepest element under the point. The loop climbs the visual
            // tree until it meets a T, such as an item container, or runs out of parents.
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element == null ? null : control.ItemContainerGenerator.ItemFromContainer(element);
        }

        public static bool ContainsAll(this IEnumerable source, IEnumerable<object> items)
        {
            // A null source gives false. With a non-null source, an empty items sequence gives
            // true.
            var all = source?.Cast<object>().ToList();
            return all != null && items.All(all.Contains);
        }
    }

    public static class TabletHelper
    {
        /// <summary>
        /// Removes every tablet device from WPF's stylus handling, as Microsoft documents for
        /// turning off the real-time stylus.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            try
            {
                var devices = Tablet.TabletDevices;
                // StylusLogic is a non-public property of the input manager, read by reflection.
                // Any reflection failure lands in the empty catch, leaving tablet support as it
                // was.
                var stylusLogic = typeof(InputManager).InvokeMember("StylusLogic", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, InputManager.Current, null);
                // Loops at most as many times as there were tablets at the start, each time
                // removing the tablet at index 0. Two tablets mean two calls, and the loop also
                // ends once Count reaches zero.
                for (var i = devices.Count; stylusLogic != null && devices.Count > 0 && i > 0; i--)
                {
                    stylusLogic.GetType().InvokeMember("OnTabletRemoved", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, stylusLogic, new object[] { (uint)0 });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
