/*
 * Sign-in view that takes keyboard focus as soon as it has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();
            // Keyboard.Focus succeeds only on focusable elements, hence this flag.
            this.Focusable = true;
            this.Loaded += (s, e) =>
            {
                Keyboard.Focus(this);
            };
        }
    }
}
