/*
 * Steps a ListBox selection with two buttons from its template and hides each button at its end of
 * the list. OnApplyTemplate looks the buttons up by name and wires their clicks to move
 * SelectedIndex by one. It also subscribes to SelectionChanged, so each selection change refreshes
 * the arrows and scrolls the selected item into view. If either button is missing, nothing is
 * wired.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public class ExtendedListBox : ListBox
    {
        public static readonly DependencyProperty LeftNavigationArrowProperty = DependencyProperty.RegisterAttached(
            "LeftNavigationArrow", typeof(Button), typeof(ExtendedListBox), new PropertyMetadata(null));

        public static readonly DependencyProperty RightNavigationArrowProperty = DependencyProperty.RegisterAttached(
            "RightNavigationArrow", typeof(Button), typeof(ExtendedListBox), new PropertyMetadata(null));

        private Button _leftNavigationArrow;
        private Button _rightNavigationArrow;

        public override void OnApplyTemplate()
        {
            // Both buttons are looked up in the visual tree by name. If either is not found, the
            // method returns after the base call and no navigation is wired.
            _leftNavigationArrow = this.FindVisualChild<Button>("LeftNavigationButton");
            _rightNavigationArrow = this.FindVisualChild<Button>("RightNavigationButton");

            base.OnApplyTemplate();

            if (_leftNavigationArrow == null || _rightNavigationArrow == null)
            {
                return;
            }

            // With no selection (-1), the first click selects item 0 and stops there, since 0 is
            // not above 0. Otherwise the selection moves one step left and never goes below 0.
            _leftNavigationArrow.Click += (ls, le) =>
                                          {
                                              if (SelectedIndex < 0)
                                              {
                                                  SelectedIndex = 0;
                                              }

                                             if (SelectedIndex > 0)
                                             {
                                                 SelectedIndex--;
                                             }
                                          };

            // Moves one step right, up to Items.Count - 1. From no selection it goes to item 0, as
            // long as the list has items.
            _rightNavigationArrow.Click += (rs, re) =>
                                           {
                                               if (SelectedIndex < Items.Count - 1)
                                               {
                                                   SelectedIndex++;
                                               }
                                           };

            // Removing the handler before adding it keeps a single subscription when the template
            // is applied again.
            SelectionChanged -= OnSelectionChangedUpdateNavigation;
            SelectionChanged += OnSelectionChangedUpdateNavigation;

            ScrollIntoView(SelectedItem);

            UpdateNavigationArrowsVisibility();
        }

        private void OnSelectionChangedUpdateNavigation(object s, SelectionChangedEventArgs e)
        {
            UpdateNavigationArrowsVisibility();
            ScrollIntoView(SelectedItem);
        }

        /// <summary>
        /// Hidden, not Collapsed, keeps each button's layout space. With an empty list both buttons
        /// are hidden, since -1 is neither above 0 nor below -1. This runs only after both buttons
        /// have been found.
        /// </summary>
        private void UpdateNavigationArrowsVisibility()
        {
            _leftNavigationArrow.Visibility = SelectedIndex > 0 ? Visibility.Visible : Visibility.Hidden;
            _rightNavigationArrow.Visibility = SelectedIndex < Items.Count - 1 ? Visibility.Visible : Visibility.Hidden;
        }

        public static void SetLeftNavigationArrow(UIElement element, Button value)
        {
            element.SetValue(LeftNavigationArrowProperty, value);
        }

        public static Button GetLeftNavigationArrow(UIElement element)
        {
            return (Button)element.GetValue(LeftNavigationArrowProperty);
        }

        public static void SetRightNavigationArrow(UIElement element, Button value)
        {
            element.SetValue(RightNavigationArrowProperty, value);
        }

        public static Button GetRightNavigationArrow(UIElement element)
        {
            return (Button) element.GetValue(RightNavigationArrowProperty);
        }
    }
}
