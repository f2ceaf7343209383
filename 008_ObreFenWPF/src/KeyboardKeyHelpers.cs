/*
 * Lets a control run a command from a key press by way of two attached properties, one for the
 * command and one for the key. Setting the command property hooks the control's KeyDown so that
 * Return runs the command. OnKeyDown is a separate handler that reads both properties from the
 * sender and runs the command when the pressed key matches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF
{
    internal static class KeyboardKeyHelpers
    {
        /// <summary>
        /// Its change callback wires up the key handler, so attaching the command is enough to make
        /// Return work with no other hookup.
        /// </summary>
        public static readonly DependencyProperty KeyboardKeyCommandProperty =
            DependencyProperty.RegisterAttached("KeyboardKeyCommand", typeof(ICommand), typeof(KeyboardKeyHelpers),
                new PropertyMetadata(null, OnKeyboardKeyCommandChanged));

        /// <summary>
        /// Defaults to Enter, which has the same enum value as Return in WPF. Only OnKeyDown reads
        /// this property.
        /// </summary>
        public static readonly DependencyProperty KeyboardKeyProperty =
            DependencyProperty.RegisterAttached("KeyboardKey", typeof(Key), typeof(KeyboardKeyHelpers), new PropertyMetadata(Key.Enter));

        public static ICommand GetKeyboardKeyCommand(DependencyObject target)
        {
            return (ICommand) target.GetValue(KeyboardKeyCommandProperty);
        }

        public static void SetKeyboardKeyCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(KeyboardKeyCommandProperty, value);
        }

        public static Key GetKeyboardKey(DependencyObject target)
        {
            return (Key) target.GetValue(KeyboardKeyProperty);
        }

        public static void SetKeyboardKey(DependencyObject target, Key value)
        {
            target.SetValue(KeyboardKeyProperty, value);
        }

        private static void OnKeyboardKeyCommandChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            var command = (ICommand) e.NewValue;
            var element = (FrameworkElement) target;

            ((Control)element).KeyDown -= OnReturnKeyDown;
            ((Control)element).KeyDown += OnReturnKeyDown;
        }

        private static void OnReturnKeyDown(object sender, KeyEventArgs args)
        {
            // Runs the command currently attached to the sender, and passes null as
            // the Execute parameter.
            if (args.Key == Key.Return)
            {
                GetKeyboardKeyCommand((DependencyObject)sender)?.Execute(null);
            }
        }

        public static void OnKeyDown(object sender, KeyEventArgs args)
        {
            var element = sender as Control;
            // Compares against the key attached to the sender, which is Enter unless set, so one
            // handler can serve controls that use different keys.
            var key = (Key)element.GetValue(KeyboardKeyProperty);
            if (args.Key == key)
            {
                var command = (ICommand)element.GetValue(KeyboardKeyCommandProperty);
                command?.Execute(null);
            }
        }
    }
}
