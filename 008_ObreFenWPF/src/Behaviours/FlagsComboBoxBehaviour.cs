/*
 * Drives a combo box from the left and right arrow buttons in its template and from its content
 * area. The arrows step the selection backward or forward and wrap at either end. A click on the
 * content flips between the entries of a two-item list, or opens the drop-down for longer lists.
 * The template parts are found once on attach and unhooked on detach, and every selection change
 * goes through SetSelectedIndex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    class FlagsComboBoxBehaviour : Behavior<ComboBox>
    {
        private ToggleButton _leftArrow;
        private ToggleButton _rightArrow;
        private Grid _content;

        protected override void OnAttached()
        {
            // ApplyTemplate builds the template now, so FindName can resolve the named parts
            // before the control is first laid out.
            AssociatedObject.ApplyTemplate();
            if (AssociatedObject.Template != null)
            {
                _leftArrow = AssociatedObject.Template.FindName("PART_ButtonLeft", AssociatedObject) as ToggleButton;
                _content = AssociatedObject.Template.FindName("PART_Content", AssociatedObject) as Grid;
                _rightArrow = AssociatedObject.Template.FindName("PART_ButtonRight", AssociatedObject) as ToggleButton;

                _leftArrow.Click += LeftArrow_Click;
                _rightArrow.Click += RightArrow_Click;
                _content.MouseDown += Content_MouseDown;
            }
        }

        private void Content_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With exactly two items, advancing from 0 gives 1 and advancing from 1 wraps to 0, so
            // a click acts as a toggle.
            if (AssociatedObject.Items.Count == 2)
            {
                IncreaseSelectedIndex();
            }
            else
            {
                AssociatedObject.IsDropDownOpen = true;
            }
            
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
        }

        private void IncreaseSelectedIndex()
        {
            var newValue = AssociatedObject.SelectedIndex;
            newValue ++;
            // Wraps past the last entry: with 5 items, index 4 steps to 5, which equals the count
            // and becomes 0.
            if(newValue == AssociatedObject.Items.Count)
            {
                newValue = 0;
            }
            SetSelectedIndex(newValue);
        }

        private void DecreaseSelectedIndex()
        {
            var newValue = AssociatedObject.SelectedIndex;
            newValue--;
            if (newValue < 0)
            {
                // Stepping back from 0, or from no selection (-1), wraps to the last entry.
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
