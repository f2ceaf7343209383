/*
 * Keeps an editable ComboBox to digits and runs a command once typing pauses. Typed text, key
 * presses and accepted text pastes each stop and restart one DispatcherTimer. The timer therefore
 * ticks only after the user has been idle for the configured delay. On that tick the timer stops,
 * UpdateSourceCommand runs if it allows it, and the drop-down opens only if items exist. Gaining
 * focus opens the list when it has items, and losing focus or changing selection closes it.
 * OnAttached must run before any handler, since every handler uses the timer it creates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    /// <summary>
    /// Restricts an editable <see cref="ComboBox"/> to digits and executes an update command
    /// once the user has stopped typing for a configurable delay, opening the drop-down when items are available.
    /// </summary>
    public class ComboBoxAutoCompleteBehaviour : Behavior<ComboBox>
    {
        /// <summary>
        /// Attached so it can be set on the ComboBox itself, which is where the behaviour reads it.
        /// It is null by default, and then a tick only refreshes the drop-down state.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceCommandProperty =
            DependencyProperty.RegisterAttached("UpdateSourceCommand", typeof(ICommand),
                typeof(ComboBoxAutoCompleteBehaviour),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Idle time in milliseconds before the command runs, 1000 by default. It is read once in
        /// OnAttached, so a value set afterwards does not change the timer interval.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceDelayMsProperty =
            DependencyProperty.RegisterAttached("UpdateSourceDelayMs", typeof(int),
                typeof(ComboBoxAutoCompleteBehaviour),
                new UIPropertyMetadata(1000));

        public static ICommand GetUpdateSourceCommand(Control o)
        {
            return (ICommand)o.GetValue(UpdateSourceCommandProperty);
        }

        public static void SetUpdateSourceCommand(Control o, ICommand value)
        {
            o.SetValue(UpdateSourceCommandProperty, value);
        }

        public static int GetUpdateSourceDelayMs(Control o)
        {
            return (int)o.GetValue(UpdateSourceDelayMsProperty);
        }

        public static void SetUpdateSourceDelayMs(Control o, int value)
        {
            o.SetValue(UpdateSourceDelayMsProperty, value);
        }

        private DispatcherTimer _timer;
        private Control _uiElement;

        protected override void OnAttached()
        {
            _uiElement = AssociatedObject;

            if (_uiElement == null)
            {
                return;
            }

            _uiElement.PreviewTextInput += OnTextInput;
            _uiElement.PreviewKeyDown += OnPreviewKeyDown;
            _uiElement.LostFocus += OnLostFocus;
            _uiElement.GotFocus += OnGotFocus;
            AssociatedObject.SelectionChanged += OnSelectionChanged;

            // DataObject is for copy and pasting
            DataObject.AddPastingHandler(_uiElement, OnPaste);

            // Created stopped; only the input and paste handlers start it.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(GetUpdateSourceDelayMs(_uiElement))
            };
            _timer.Tick += OnTimerTick;
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AssociatedObject.IsDropDownOpen = false;
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            AssociatedObject.IsDropDownOpen = false;
        }

        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.HasItems)
            {
                AssociatedObject.IsDropDownOpen = true;
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping first means one pause gives one execution instead of one per interval.
            _timer.Stop();

            // When the ComboBox is read-only the tick does nothing, not even the drop-down update.
            if (_uiElement == null || (_uiElement as ComboBox).IsReadOnly)
            {
                return;
            }

            ICommand command = GetUpdateSourceCommand(_uiElement);
            // The command receives null as its parameter for both CanExecute and Execute.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }

            // Evaluated after Execute returns, so items the command has filled in by then open the
            // list, and an empty result closes it.
            AssociatedObject.IsDropDownOpen = AssociatedObject.HasItems;
        }

        protected override void OnDetaching()
        {
            _timer.Stop();
            _timer = null;

            _uiElement.PreviewTextInput -= OnTextInput;
            _uiElement.PreviewKeyDown -= OnPreviewKeyDown;
            _uiElement.LostFocus -= OnLostFocus;
            _uiElement.GotFocus -= OnGotFocus;
            ((ComboBox)_uiElement).SelectionChanged -= OnSelectionChanged;

            DataObject.RemovePastingHandler(_uiElement, OnPaste);
        }

        /// <summary>
        /// Rejects any typed text that is not made of digits and restarts the update delay.
        /// </summary>
        private void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            // True if text is not digits
            if (e.Text.Any((c) => !Char.IsDigit(c)))
            {
                e.Handled = true;
            }

            // Stop then Start resets the countdown. With the 1000 ms default, digits typed at 0 ms
            // and 400 ms run the command once, at 1400 ms. This also happens when the text was
            // rejected above.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Suppresses the space key and restarts the update delay.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key restarts the delay below, including keys that type nothing such as arrows;
            // only Space is swallowed.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

            _timer.Stop();
            _timer.Start();
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Trim means outer whitespace is ignored by the check. " 42 " passes, while "4 2"
                // or "4a" cancels the paste. Whitespace-only text also passes, because Any over no
                // characters is false.
                if (Convert.ToString(e.DataObject.GetData(DataFormats.Text))
                        .Trim()
                        .Any((c) => !Char.IsDigit(c)))
                {
                    e.CancelCommand();
                    return;
                }

                _timer.Stop();
                _timer.Start();
            }
            else
            {
                // Pastes with no text format are always cancelled and do not restart the delay.
                e.CancelCommand();
            }
        }
    }
}
