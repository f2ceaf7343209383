/*
 * The admin screen, registered only with admin access: it restarts the device server, reopens the
 * terminal log window, and shows the achievement and device icon galleries.
 */
using ObreFen.Service;
using ObreFen.WPF.Common;

namespace ObreFen.WPF
{
    public class AdminDebugViewModel : NavigationViewModel
    {
        public AdminDebugViewModel(NavigationController navigationController, IObreFenService service) : base(navigationController)
        {
            RestartServiceCommand = new RelayCommand(o => _navigationController.MainViewModel.RestartService());
            ShowTerminalLogCommand = new RelayCommand(o => _navigationController.ShowTerminalLogWindow());
        }

        public RelayCommand RestartServiceCommand { get; }
        public RelayCommand ShowTerminalLogCommand { get; }
        public TestAchievementIconsViewModel AchievementIcons { get; } = new TestAchievementIconsViewModel();
        public TestSvgIconsViewModel SvgIcons { get; } = new TestSvgIconsViewModel();

        public override void Navigated(INavigationArguments navigationArguments)
        {
        }

        public override void NavigatedFrom()
        {
        }
    }
}
