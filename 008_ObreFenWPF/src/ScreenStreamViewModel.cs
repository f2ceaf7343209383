/*
 * What the results stream windows show: the running game's statistic, its state and the session,
 * the clock shared with the main window, and the scale the operator picks for the overlay.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class ScreenStreamViewModel : BaseViewModel
    {
        private GameStatisticViewModel _gameStatisticViewModel;
        private GameStateType _gameState;
        private IGameSessionInfoProvider _gameSessionInfo;
        private DateTimeClockViewModel _dateTimeClockViewModel;
        private ScreenStreamScaleType _scaleType = ScreenStreamScaleType.Normal;

        public ScreenStreamViewModel(bool showClock)
        {
            ShowClock = showClock;
        }

        public bool ShowClock { get; }
        public DateTimeClockViewModel DateTimeClockViewModel { get => _dateTimeClockViewModel; set => SetField(ref _dateTimeClockViewModel, value); }
        public GameStatisticViewModel GameStatisticViewModel { get => _gameStatisticViewModel; set => SetField(ref _gameStatisticViewModel, value); }
        public GameStateType GameState { get => _gameState; set => SetField(ref _gameState, value); }
        public IGameSessionInfoProvider GameSessionInfo { get => _gameSessionInfo; set => SetField(ref _gameSessionInfo, value); }
        public ScreenStreamScaleType ScaleType { get => _scaleType; set => SetField(ref _scaleType, value); }
    }
}
