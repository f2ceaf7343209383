/*
 * Gives a combo box arrow-button and content-click navigation that depends on how many items the
 * list has. The arrows step the selection and wrap around at either end. A click on the content
 * cycles to the next item for short lists and toggles the drop-down for longer ones. Template
 * parts are found once on attach, after the template is forced to apply, and their handlers are
 * removed on detach. Every selection change goes through SetSelectedIndex.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    class ComboBoxBehaviour : Behavior<ComboBox>
    {
        /// <summary>
        /// Lists with this many items or fewer count as short, so at 3 items a content click cycles
        /// the selection rather than opening the list.
        /// </summary>
        private const int MIN_ITEMS_FOR_VISIBILITY = 3;
        private ToggleButton _leftArrow;
        private ToggleButton _rightArrow;
        private Grid _content;

        protected override void OnAttached()
        {
            AssociatedObject.ApplyTemplate();
            if (AssociatedObject.Template != null)
            {
                _leftArrow = AssociatedObject.Template.FindName("PART_ButtonLeft", AssociatedObject) as ToggleButton;
                _content = AssociatedObject.Template.FindName("PART_Content", AssociatedObject) as Grid;
                _rightArrow = AssociatedObject.Template.FindName("PART_ButtonRight", AssociatedObject) as ToggleButton;

                _leftArrow.Click += LeftArrow_Click;
                _rightArrow.Click += RightArrow_Click;
                _content.MouseDown += Content_MouseDown;
                AssociatedObject.DataContextChanged += AssociatedObject_DataContextChanged;
            }
        }

        private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssociatedObject.Items.Refresh();
            if(AssociatedObject.Items.Count <= MIN_ITEMS_FOR_VISIBILITY)
            {
                _leftArrow.Visibility = Visibility.Hidden;
                _rightArrow.Visibility = Visibility.Hidden;
            }
            else
            {
                _leftArrow.Visibility = Visibility.Visible;
                _rightArrow.Visibility = Visibility.Visible;
            }
        }

        private void Content_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With 3 items and index 2, a click wraps to index 0. With 4 or more items, the click
            // opens or closes the list instead.
            if(AssociatedObject.Items.Count <= MIN_ITEMS_FOR_VISIBILITY)
            {
                IncreaseSelectedIndex();
                return;
            }
            AssociatedObject.IsDropDownOpen = !AssociatedObject.IsDropDownOpen;
        }

        private void RightArrow_Click(object sender, RoutedEventArgs e)
        {
            IncreaseSelectedIndex();
        }

        private void LeftArrow_Click(object sender, RoutedEventArgs e)
        {
            DecreaseSelectedIndex();
        }

        protected override void OnDetaching()
        {
            _leftArrow.Click -= LeftArrow_Click;
            _rightArrow.Click -= RightArrow_Click;
            _content.MouseDown -= Content_MouseDown;
            AssociatedObject.DataContextChanged -= AssociatedObject_DataContextChanged;
        }

        private void IncreaseSelectedIndex()
        {
            var newValue = AssociatedObject.SelectedIndex;
            newValue ++;
            // Example: with 4 items, index 3 steps to 4, which equals the count and wraps to 0. No
            // selection (-1) steps to 0.
            if (newValue == AssociatedObject.Items.Count)
            {
                newValue = 0;
            }
            SetSelectedIndex(newValue);
        }

        private void DecreaseSelectedIndex()
        {
            var newValue = AssociatedObject.SelectedIndex;
            newValue--;
            if(newValue < 0)
            {
                // Stepping back from 0, or from no selection, wraps to the last item, Count - 1.
                newValue = AssociatedObject.Items.Count - 1;
            }
            SetSelectedIndex(newValue);
        }

        private void SetSelectedIndex(int index)
        {
            AssociatedObject.SelectedIndex = index;
        }
    }
}
