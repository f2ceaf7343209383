/*
 * Runs a bound command when a chosen key is pressed while a button has keyboard focus. KeyboardKey
 * is a plain property set in markup, while KeyboardKeyCommand is a dependency property so that it
 * can be bound. The button is given focus on attach so that key presses reach it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class KeyboardCommandBehaviour : Behavior<Button>
    {
        public static readonly DependencyProperty KeyboardKeyCommandProperty = DependencyProperty.Register(nameof(KeyboardKeyCommand), typeof(ICommand), typeof(KeyboardCommandBehaviour), new PropertyMetadata(null));

        public Key KeyboardKey { get; set; }
        public ICommand KeyboardKeyCommand
        {
            get => (ICommand)GetValue(KeyboardKeyCommandProperty);
            set => SetValue(KeyboardKeyCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            AssociatedObject.MouseDown += AssociatedObject_MouseDown;

            Keyboard.Focus(AssociatedObject);
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            // Only an exact key match runs the command, which receives null as its parameter.
            // CanExecute is not consulted.
            if (e.Key == KeyboardKey)
            {
                KeyboardKeyCommand?.Execute(null);
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
        }
    }
}
