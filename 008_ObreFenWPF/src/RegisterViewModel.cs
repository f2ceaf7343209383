/*
 * View model for the user registration form. Register validates the login, password and phone
 * through the authentication manager, adds the user, and reports any failure in an error dialog
 * before navigating away. On first run, when no users exist, the login is fixed to "Administrator"
 * and read-only, and cancelling is disabled so a first account must be created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class RegisterViewModel : NavigationViewModel
    {
        private readonly AuthenticationManager _authManager;

        private string _login;
        private bool _loginReadOnly;
        private SecureString _password;
        private SecureString _passwordRepeat;
        private string _phoneNumber;
        private List<IUserRoleDataContract> _userRoles;
        private IUserRoleDataContract _role;

        public RelayCommand RegisterCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }

        public RegisterViewModel(NavigationController navigationController, AuthenticationManager authenticationManager)
            : base(navigationController)
        {
            _authManager = authenticationManager;
            // Register can run only while IsPasswordValid holds, that is, while a password is set
            // and both entries match.
            RegisterCommand = new RelayCommand(
                async o => { await Register(); },
                x => IsPasswordValid);

            // This is read once here, so the cancel command's availability stays fixed for the
            // life of this view model.
            var hasUsers = _authManager.HasAnyUsers();
            CancelCommand = new RelayCommand(
                o => Cancel(),
                x => hasUsers);

            if (!hasUsers)
            {
                LoginReadOnly = true;
                Login = "Administrator";
            }

            // Reading UserRoles loads and caches the role list; the role defaults to the first
            // entry, or null when there are none.
            _role = UserRoles?.FirstOrDefault();
        }

        public string Login
        {
            get { return _login; }
            set { SetField(ref _login, value); }
        }

        public bool LoginReadOnly
        {
            get { return _loginReadOnly; }
            set { SetField(ref _loginReadOnly, value); }
        }

        public SecureString Password
        {
            get { return _password; }
            // The two derived property names are passed to SetField because both are computed from
            // this value and from PasswordRepeat.
            set { SetField(ref _password, value, nameof(IsPasswordValid), nameof(PasswordsEqual)); }
        }

        public SecureString PasswordRepeat
        {
            get { return _passwordRepeat; }
            set { SetField(ref _passwordRepeat, value, nameof(IsPasswordValid), nameof(PasswordsEqual)); }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetField(ref _phoneNumber, value); }
        }

        /// <summary>
        /// Two matching entries are enough here, for example "abc" and "abc"; any strength rules
        /// are left to ValidateUser in Register.
        /// </summary>
        public bool IsPasswordValid => Password != null && Password.SecureStringToString() == PasswordRepeat.SecureStringToString();

        public bool PasswordsEqual => Password.SecureStringToString() == PasswordRepeat.SecureStringToString();

        public List<IUserRoleDataContract> UserRoles => _userRoles ?? (_userRoles = _authManager.GetUserRoles());

        public IUserRoleDataContract Role
        {
            get { return _role; }
            set { SetField(ref _role, value); }
        }

        public override void Navigated(INavigationArguments navigationArguments)
        {
        }

        public override void NavigatedFrom()
        {
        }

        private async Task Register()
        {
            string message;
            // Validation runs before saving, and on failure its message is shown and nothing is
            // stored.
            if (!_authManager.ValidateUser(Login, Password.SecureStringToString(), PhoneNumber, out message))
            {
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, message);
                return;
            }
            var result = await _authManager.AddUser(Login, Password.SecureStringToString(), PhoneNumber, Role);
            if (!result.Ok)
            {
                // The failure text from AddUser is placed into the localized "UserErrorSaving"
                // message.
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, string.Format(LocalizationHelper.GetMessageByKey("UserErrorSaving"), result.Message));
                return;
            }

            // When there is no page to go back to, as on first run, the login page is navigated to
            // first; NavigateBack is then called in either case.
            if (!_navigationController.BackActionAvailable)
            {
                _navigationController.NavigateLogin();
            }
            _navigationController.NavigateBack();
        }

        private void Cancel()
        {
            _navigationController.NavigateBack();
        }
    }
}
