/*
 * Exposes a PasswordBox's contents as a bindable SecureString. On attach, the behaviour looks up
 * the first PasswordBehavior registered on the same box and subscribes to PasswordChanged. Each
 * change then writes the box's SecurePassword into that behaviour's Password, and the two-way
 * default carries it to the bound source. Detaching removes the subscription.
 */
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interactivity;

namespace ObreFen.WPF.Behaviours
{
    /// <summary>
    /// Exposes the <see cref="PasswordBox.SecurePassword"/> of the associated <see cref="PasswordBox"/>
    /// through the bindable <see cref="Password"/> property, which binds two way by default.
    /// </summary>
    public class PasswordBehavior : Behavior<PasswordBox>
    {
        /// <summary>
        /// The first PasswordBehavior in the box's behaviour collection at attach time. When
        /// several are attached to one box, only that one's Password is updated.
        /// </summary>
        private PasswordBehavior _behavior;

        protected override void OnAttached()
        {
            base.OnAttached();

            _behavior = Interaction.GetBehaviors(AssociatedObject)
                                    .OfType<PasswordBehavior>()
                                    .FirstOrDefault();
            SubcribePasswordChanged();
        }

        protected override void OnDetaching()
        {
            UnSubcribePasswordChanged();
            base.OnDetaching();
        }

        #region Methods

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
        }
        #endregion

        public SecureString Password
        {
            get { return ((SecureString)GetValue(PasswordProperty)); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding push each value to the view model without
        /// setting Mode.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(SecureString), typeof(PasswordBehavior),
                new FrameworkPropertyMetadata(OnPasswordPropertyChanged)
                {
                    BindsTwoWayByDefault = true
                });

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_behavior != null)
            {
                // Runs on every edit, so the bound source is updated keystroke by keystroke with
                // the SecureString the box returns.
                _behavior.Password = AssociatedObject.SecurePassword;
            }
        }
    }
}
