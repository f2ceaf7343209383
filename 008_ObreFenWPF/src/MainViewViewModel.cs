/*
 * The main menu shown after sign-in. It opens the screens nothing else reaches: the game session
 * (from which scenarios, lobby, statistics and sounds open), device settings, the client base,
 * tournaments, the device catalogue, the admin screen when admin access is set, and exit.
 */
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class MainViewViewModel : NavigationViewModel
    {
        public MainViewViewModel(NavigationController navigationController) : base(navigationController)
        {
            NavigateGameSessionCommand = new RelayCommand(o => _navigationController.NavigateGameSessionView(new GameSessionNavigationArguments(null)));
            NavigateSystemSettingsCommand = new RelayCommand(o => _navigationController.NavigateSystemSettings());
            NavigateClientBaseCommand = new RelayCommand(o => _navigationController.NavigateClientBase());
            NavigateTournamentsCommand = new RelayCommand(o => _navigationController.NavigateTournaments());
            NavigateAboutCommand = new RelayCommand(o => _navigationController.NavigateAbout());
            NavigateAdminCommand = new RelayCommand(o => _navigationController.NavigateAdminView(), o => HasAdminAccess);
            ExitCommand = new RelayCommand(o => _navigationController.NavigateExit());
        }

        public RelayCommand NavigateGameSessionCommand { get; }
        public RelayCommand NavigateSystemSettingsCommand { get; }
        public RelayCommand NavigateClientBaseCommand { get; }
        public RelayCommand NavigateTournamentsCommand { get; }
        public RelayCommand NavigateAboutCommand { get; }
        public RelayCommand NavigateAdminCommand { get; }
        public RelayCommand ExitCommand { get; }

        public bool HasAdminAccess => SettingsModel.Instance.HasAdminAccess;

        public override void Navigated(INavigationArguments navigationArguments)
        {
        }

        public override void NavigatedFrom()
        {
        }
    }
}
