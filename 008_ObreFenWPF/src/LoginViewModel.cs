/*
 * Holds the login name and remember-password flag for a login view and checks credentials through
 * AuthenticationManager. LoginCommand receives the view's PasswordBox, reads its password and, if
 * it is valid, navigates to the main view; otherwise it shows a localized error.
 */
using ObreFen.WPF.Common;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class LoginViewModel : NavigationViewModel
    {
        private readonly AuthenticationManager _authenticationManager;
        private string _login;
        private bool _rememberPassword;

        #region CommandsVars

        public RelayCommand<Object> LoginCommand { get; set; }

        #endregion

        public LoginViewModel(NavigationController navigationController, AuthenticationManager authenticationManager) : base(navigationController)
        {
            _authenticationManager = authenticationManager;

            // Enabled only while Login.Empty() returns false; Login is prefilled below, so the
            // command starts enabled.
            LoginCommand = new RelayCommand<Object>(LogIn, x => !Login.Empty());

            Login = "Administrator";
        }

        #region ViewModelsVars

        public String Login
        {
            get => _login;
            set => SetField(ref _login, value, nameof(Login));
        }

        public Boolean RememberPassword
        {
            get => _rememberPassword;
            set => SetField(ref _rememberPassword, value, nameof(RememberPassword));
        }

        #endregion

        public override void Navigated(INavigationArguments navigationArguments) { }

        public override void NavigatedFrom() { }

        private void LogIn(Object param)
        {
            // The PasswordBox itself is passed in rather than a bound string; any other parameter
            // makes the command do nothing.
            if (!(param is PasswordBox passwordBox)) return;
            var password = passwordBox.Password;
            Authenticate(password);
        }

        private void Authenticate(String password)
        {
            var isValid = _authenticationManager.Login(Login, password);
            if (!isValid)
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, LocalizationHelper.GetMessageByKey("UserInvalidPassword"));
                return;
            }

            _navigationController.NavigateMainView();
        }
    }
}
