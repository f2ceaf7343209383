/*
 * A repeating timer that passes a fixed state to its callback: Start sets the first delay in
 * seconds, after which it fires every period.
 */
using System;
using System.Threading;

namespace ObreFen.Common
{
    public class TimerEx : IDisposable
    {
        private readonly Timer _timer;
        private readonly int _periodMs;

        public TimerEx(int periodMs, Action<object> callback, object state)
        {
            _periodMs = periodMs;
            _timer = new Timer(x => callback(x), state, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start(double firstDelaySeconds) => _timer.Change(TimeSpan.FromSeconds(firstDelaySeconds), TimeSpan.FromMilliseconds(_periodMs));

        public void Stop() => _timer.Change(Timeout.Infinite, Timeout.Infinite);

        public void Dispose() => _timer.Dispose();
    }
}
