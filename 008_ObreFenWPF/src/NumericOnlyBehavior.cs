/*
 * Limits a TextBox to digits while the attached IsEnabled flag is true, and lifts the limit when
 * the flag goes false. Typed text, the space key and pasted data each go through their own
 * handler. Typed and pasted text share one check that accepts only strings made entirely of 0-9.
 * Elements that are not a TextBox ignore the flag.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF
{
    public class NumericOnlyBehavior
    {
        // Attached Property for IsEnabled
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(NumericOnlyBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        // Getter for IsEnabled property
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        // Setter for IsEnabled property
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        // Event handler for IsEnabled property changes
        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if ((bool)e.NewValue)
                {
                    // The callback runs only when the value changes, so each change to true adds
                    // the handlers once and the next change to false removes them.
                    textBox.PreviewTextInput += OnPreviewTextInput;
                    textBox.PreviewKeyDown += OnPreviewKeyDown;
                    DataObject.AddPastingHandler(textBox, OnPaste);
                }
                else
                {
                    textBox.PreviewTextInput -= OnPreviewTextInput;
                    textBox.PreviewKeyDown -= OnPreviewKeyDown;
                    DataObject.RemovePastingHandler(textBox, OnPaste);
                }
            }
        }

        // Handles the preview text input event
        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text. For example "7" passes, while "a" or
            // "-" is blocked.
            e.Handled = !IsTextNumeric(e.Text);
        }

        // Handles the preview key down event to prevent space input
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The space key does not reach PreviewTextInput in a TextBox, so it is blocked here at
            // key-down.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        // Handles the paste event
        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!IsTextNumeric((string)e.DataObject.GetData(typeof(string))))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Data with no string form, such as an image, is refused outright.
                e.CancelCommand();
            }
        }

        // Checks if the text is numeric
        private static bool IsTextNumeric(string text)
        {
            // Requires at least one digit and nothing else. "123" passes, while "12 3", "1.5" and
            // an empty string all fail.
            var regex = new Regex(@"^[0-9]+\z"); 
            return regex.IsMatch(text);
        }
    }
}
