/*
 * Lets a click anywhere on the combo box's templated content area open or close its drop-down. The
 * template is applied when the behaviour attaches, so the named content part exists before the
 * mouse handler is hooked up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    class BonusesComboBoxBehaviour : Behavior<ComboBox>
    {
        private Grid _content;

        protected override void OnAttached()
        {
            AssociatedObject.ApplyTemplate();
            if (AssociatedObject.Template != null)
            {
                _content = AssociatedObject.Template.FindName("PART_Content", AssociatedObject) as Grid;

                _content.MouseDown += Content_MouseDown;
            }
        }

        private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssociatedObject.Items.Refresh();
        }

        private void Content_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the current state, so one click opens the list and the next click closes it.
            AssociatedObject.IsDropDownOpen = !AssociatedObject.IsDropDownOpen;
        }

        protected override void OnDetaching()
        {
            _content.MouseDown -= Content_MouseDown;
        }
    }
}
