/*
 * Moves the caret back to the start of a text box whenever the box loses focus, so the beginning
 * of long text is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class TextBoxResetCaretBehaviour : Behavior<TextBox>
    {
        PasswordBehavior _behavior;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.LostFocus += OnAssociatedObjectLostFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.LostFocus -= OnAssociatedObjectLostFocus;

            base.OnDetaching();
        }

        private void OnAssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SelectionStart = 0;
        }
    }
}
