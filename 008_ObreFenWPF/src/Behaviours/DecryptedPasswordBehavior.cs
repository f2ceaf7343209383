/*
 * Keeps a password box in step with two bindable properties. Whenever the user types, the box's
 * SecurePassword and plain Password are pushed into Password and PasswordDecrypted. When a binding
 * sets PasswordDecrypted, the text is written back into the box. Both properties bind two-way by
 * default, so a view model sees edits without naming a binding mode. The PasswordChanged
 * subscription is made on attach and removed on detach.
 */
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    public class DecryptedPasswordBehavior : Behavior<PasswordBox>
    {
        /// <summary>
        /// Registered without a change callback, so setting Password from a binding does not touch
        /// the box; this property only carries the value out.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(
                nameof(Password), typeof(SecureString), typeof(DecryptedPasswordBehavior), 
                    new FrameworkPropertyMetadata(default(PropertyChangedCallback))
                    { 
                BindsTwoWayByDefault = true
                    });

        public static readonly DependencyProperty PasswordDecryptedProperty =
            DependencyProperty.Register(
                nameof(PasswordDecrypted), typeof(string), typeof(DecryptedPasswordBehavior), 
                    new FrameworkPropertyMetadata(OnPasswordDecryptedPropertyChanged)
                    {
                BindsTwoWayByDefault = true
                    });

        private DecryptedPasswordBehavior _behavior;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Finds the first DecryptedPasswordBehavior attached to the same box, and OnPasswordChanged
            // writes to that one. If several are attached, only the first receives updates.
            _behavior = Interaction.GetBehaviors(AssociatedObject).OfType<DecryptedPasswordBehavior>().FirstOrDefault();

            SubcribePasswordChanged();
        }

        protected override void OnDetaching()
        {
            UnSubcribePasswordChanged();

            base.OnDetaching();
        }

        private void SubcribePasswordChanged()
        {
            AssociatedObject.PasswordChanged += OnPasswordChanged;
        }

        private void UnSubcribePasswordChanged()
        {
            AssociatedObject.PasswordChanged -= OnPasswordChanged;
        }

         private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as DecryptedPasswordBehavior;
            var passwordBox = behavior.AssociatedObject;
            if (passwordBox == null) return;

            behavior.PasswordDecrypted = passwordBox.Password;
        }

        private static void OnPasswordDecryptedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (d as DecryptedPasswordBehavior).AssociatedObject;
            if (passwordBox == null) return;

            var newValue = e.NewValue as string;

            // The comparison stops a loop. Typing raises PasswordChanged, which sets
            // PasswordDecrypted, which calls back here with the same text and so leaves the box
            // alone.
            if (passwordBox.Password != newValue) passwordBox.Password = newValue;
        }

        public SecureString Password
        { 
            get => (SecureString)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public string PasswordDecrypted
        {
            get => (string)GetValue(PasswordDecryptedProperty);
            set => SetValue(PasswordDecryptedProperty, value);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_behavior != null)
            {
                _behavior.Password = AssociatedObject.SecurePassword;
                _behavior.PasswordDecrypted = AssociatedObject.Password;
            }
        }
    }
}
