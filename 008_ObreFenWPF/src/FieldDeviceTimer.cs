/*
 * Measures time for one field-device timer in one of two modes: Direct adds up time across start
 * and stop pairs, while CountBack shows what remains of a set duration since the last start. Start
 * and Stop are locked and ignore repeated calls. The display is computed from the clock on every
 * read, so an owner must call RaiseTimeLeftChange periodically to refresh bound text.
 */
using System;

using ObreFen.Common;

namespace ObreFen.WPF
{
    public class FieldDeviceTimer : BaseViewModel
    {
        public enum FieldDeviceTimerType { CountBack = -1, Direct = 1 };

        private bool _isStarted = false;
        private object _lock = new object();
        private DateTime _lastStartTime = DateTime.MinValue;
        private TimeSpan _countBackTime = TimeSpan.Zero;
        private FieldDeviceTimerType _timerType;

        public FieldDeviceTimer(TeamValue teamColor, FieldDeviceTimerType timerType = FieldDeviceTimerType.Direct)
        {
            TeamColor = teamColor;
            _timerType = timerType;
        }

        public TeamValue TeamColor { get; }
        public TimeSpan TimeLeft { get; private set; }

        public string TimeLeftDisplay
        {
            get
            {
                var timeLeft = TimeSpan.Zero;
                if (_timerType == FieldDeviceTimerType.Direct)
                {
                    // Start times are compared with DateTime.UtcNow, so callers pass UTC event
                    // times.
                    timeLeft = TimeLeft + (_isStarted ? (DateTime.UtcNow - _lastStartTime) : TimeSpan.Zero);
                }
                else
                {
                    // A stopped countdown shows 0:00.
                    timeLeft = _isStarted ? _countBackTime - (DateTime.UtcNow - _lastStartTime) : TimeSpan.Zero;
                }

                if (timeLeft < TimeSpan.Zero) timeLeft = TimeSpan.Zero;
                // Only the minutes component and the seconds are shown, so 1 h 2 min 5 s displays
                // as 2:05.
                return timeLeft.ToString(@"m\:ss");
            }
        }

        public void Start(DateTime time)
        {
            lock (_lock)
            {
                if (_isStarted) return;
                _lastStartTime = time;
                _isStarted = true;
            }
        }

        public void Stop(DateTime stopTime)
        {
            lock (_lock)
            {
                if (_isStarted == false) return;
                _isStarted = false;
                // Adds the finished run to the total, which only the Direct display reads.
                TimeLeft += (stopTime - _lastStartTime);
            }
        }

        public void SetCountBackTime(int timeSeconds)
        {
            _countBackTime = TimeSpan.FromSeconds(timeSeconds);
        }

        public bool IsStarted=> _isStarted;

        public void RaiseTimeLeftChange()
        {
            OnPropertyChanged("TimeLeft");
            OnPropertyChanged("TimeLeftDisplay");
        }
    }
}
