/*
 * The application settings screen: the SettingsModel values (saved when the screen is left), the
 * language, the update found at start-up with its download progress, and the club statistics
 * server log-in and log-out.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class ApplicationSettingsViewModel : NavigationViewModel
    {
        private float _updateProgress;
        /// <summary>
        /// Non-null while an update runs, which keeps UpdateCommand disabled so a second update
        /// cannot start. OnUpdateCompleted clears it.
        /// </summary>
        private CancellationTokenSource _updateCancellation;

        public ApplicationSettingsViewModel(NavigationController navigationController) : base(navigationController)
        {
            UpdateCommand = new RelayCommand(o => PerformUpdate(), o => ApplicationUpdater.IsUpdateAvailable && _updateCancellation == null);
            ClubLoginCommand = new RelayCommand(o => Task.Run(ClubLogin), o => !IsClubLoggedIn);
            ClubLogoutCommand = new RelayCommand(o => ClubLogout(), o => IsClubLoggedIn);
            // Progress goes through the UpdateProgress setter so that bindings are notified. A
            // received update raises a change for UpdateVersion.
            ApplicationUpdater.DownloadFileProgressUpdated += p => UpdateProgress = p;
            ApplicationUpdater.UpdateCompleted += OnUpdateCompleted;
            ApplicationUpdater.UpdateReceived += u => OnPropertyChanged(nameof(UpdateVersion));
        }

        public RelayCommand UpdateCommand { get; }
        public RelayCommand ClubLoginCommand { get; }
        public RelayCommand ClubLogoutCommand { get; }

        public SettingsModel Settings => SettingsModel.Instance;

        public IEnumerable<CultureInfo> Languages { get; } = LanguageManager.SupportedLanguages.Select(CultureInfo.GetCultureInfo).ToArray();

        public CultureInfo SelectedLanguage
        {
            get => LanguageManager.Instance.CurrentLanguage;
            set
            {
                // Null, and a culture equal by name to the current language, are both ignored, so
                // picking the same language again neither reapplies nor stores it. A new name goes
                // into SettingsModel and reaches storage when the screen is left.
                if (value != null && value.Name != LanguageManager.Instance.CurrentLanguage.Name)
                {
                    LanguageManager.Instance.CurrentLanguage = value;
                    SettingsModel.Instance.Language = value.Name;
                }
            }
        }

        /// <summary>
        /// Null when no update has been received or the update carries no version.
        /// </summary>
        public string UpdateVersion => ApplicationUpdater.CurrentUpdate?.Version?.ToString();

        public float UpdateProgress
        {
            get => _updateProgress;
            private set => SetField(ref _updateProgress, value);
        }

        public bool IsClubLoggedIn => StatisticProvider.IsLoggedIn();

        public override void Navigated(INavigationArguments navigationArguments)
        {
            // A null property name notifies every property, so all bindings re-read values that
            // may have changed while the screen was away, such as login state and update version.
            OnPropertyChanged(null);
        }

        public override void NavigatedFrom()
        {
            // Settings edits, the language included, are saved only here.
            SettingsModel.Instance.SaveChanges();
        }

        private void PerformUpdate()
        {
            _updateCancellation = new CancellationTokenSource();
            ApplicationUpdater.PerformUpdate(_updateCancellation.Token);
        }

        private void OnUpdateCompleted(IResult result)
        {
            _updateCancellation = null;
            if (!result.Ok)
            {
                // On failure the updater's message is shown. On success nothing is shown here.
                ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
            }
        }

        private void ClubLogin()
        {
            var modal = ModalController.Instance;
            // ModalController is passed for all three dialog parameters of Login. This runs inside
            // Task.Run from ClubLoginCommand, and afterwards both the login state and Settings are
            // re-announced so their bindings refresh.
            StatisticProvider.Login(LanguageManager.Instance.CurrentLanguage, modal, modal, modal);
            OnPropertyChanged(nameof(IsClubLoggedIn));
            OnPropertyChanged(nameof(Settings));
        }

        private void ClubLogout()
        {
            // Re-announcing IsClubLoggedIn flips which of the login and logout commands the view
            // offers.
            StatisticProvider.Logout();
            OnPropertyChanged(nameof(IsClubLoggedIn));
            OnPropertyChanged(nameof(Settings));
        }
    }
}
