/*
 * Keeps a list box's selected entry near the middle of the view by scrolling past it in the
 * direction the selection moved. On attach it records the selection and works out, from the number
 * of visible items, how many steps lie between the centre and an edge. Each selection change then
 * waits for layout and for the item containers to be generated. After that, DelayedBringIntoView
 * scrolls to the item that many positions ahead of or behind the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class ScrollIntoViewForListBoxBehavior : Behavior<ListBox>
    {
        private UserControl _window;
        private int _selectedIndex;
        /// <summary>
        /// Half of the visible count minus one, rounded down; with 7 visible items it is 3.
        /// </summary>
        private int _stepsToCenter;

        /// <summary>
        /// When left null, it is measured once on attach from the items currently on screen.
        /// </summary>
        public int? VisibleItemsCount { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += this.AssociatedObject_SelectionChanged;

            Init();
        }

        private void Init()
        {
             _selectedIndex = AssociatedObject.SelectedIndex;

            if(VisibleItemsCount == null)
            {
                var linqListBox = AssociatedObject;
                    // The list box is passed both as the list and as the area the items must fit
                    // in, so only items inside its own bounds are counted.
                    VisibleItemsCount = GetVisibleItemsFromListbox(linqListBox, linqListBox).Count;
            }
            this._stepsToCenter = Math.Max(0, (int)Math.Floor((this.VisibleItemsCount - 1).Value / new decimal(2)));
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox)
            {
                ListBox listBox = sender as ListBox;

                if (listBox.SelectedItem != null)
                {
                    // Deferred through the dispatcher so the selection change finishes first.
                    // UpdateLayout then brings the containers up to date before their status is
                    // checked.
                    listBox.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        listBox.UpdateLayout();

                        if (listBox.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(this.DelayedBringIntoView));
                        }
                        else
                        {
                            // If containers are still being generated, the work resumes in
                            // ItemContainerGenerator_StatusChanged once they are ready, and that
                            // handler then unsubscribes itself.
                            listBox.ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;
                        }
                    }));
                }
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;

            if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                generator.StatusChanged -= this.ItemContainerGenerator_StatusChanged;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(this.DelayedBringIntoView));
            }
        }

        private void DelayedBringIntoView()
        {
            var linqListBox = AssociatedObject;
            // Compares the new selection with the previous one: moving down gives +1, while moving
            // up or staying in place gives -1.
            int direction = this._selectedIndex < linqListBox.SelectedIndex ? 1 : -1;
            this._selectedIndex = linqListBox.SelectedIndex;

            if (linqListBox.SelectedItem != null)
            {
                // Example with 3 steps: moving from 4 to 5 targets item 8, which leaves the
                // selection three rows above the bottom edge. Clamping keeps the target within 0
                // to Count - 1.
                int index = linqListBox.SelectedIndex + ( direction* this._stepsToCenter);

                if (index >= linqListBox.Items.Count)
                {
                    index = linqListBox.Items.Count - 1;
                }

                if (index < 0)
                {
                    index = 0;
                }

                object item = linqListBox.Items[index];

                linqListBox.ScrollIntoView(item);
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }

        private List<object> GetVisibleItemsFromListbox(ListBox listBox, FrameworkElement parentToTestVisibility)
        {
            List<object> visibleItems = new List<object>();

            if (listBox.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in listBox.Items)
                {
                    // Items are checked in order, and the scan stops at the first hidden item
                    // after a visible run, so the result is the block of items on screen.
                    if (IsUserVisible((ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item), parentToTestVisibility))
                    {
                        visibleItems.Add(item);
                    }
                    else if (visibleItems.Any())
                    {
                        break;
                    }
                }
            }

            return visibleItems;
        }

        private static bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (element == null || !element.IsVisible)
            {
                return false;
            }
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            // An item counts as visible when its top-left or bottom-right corner lies inside the
            // container, so partly shown items are included.
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }
    }
}
