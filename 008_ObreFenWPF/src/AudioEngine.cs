/*
 * Mixes two playback groups on one output device: a looping background playlist and a one-shot
 * foreground queue for event sounds. Playing an event sound lowers the background to the event
 * volume. When the foreground playlist ends, the background returns to the default volume and
 * ForegroundSoundEnded is raised.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using ObreFen.Common;

namespace ObreFen.WPF
{
    internal class AudioEngine
    {
        private readonly IPlaybackGroup _background;
        private readonly IPlaybackGroup _foreground;
        private readonly float _defaultVolume;
        private readonly float _backOnEventVolume;
        private readonly DeviceInformation _outputDevice;

        public event Action ForegroundSoundEnded;

        public PlaybackState ForegroundPlaybackState => _foreground?.PlaybackState ?? PlaybackState.Stopped;
        public PlaybackState BackgroundPlaybackState => _background?.PlaybackState ?? PlaybackState.Stopped;

        public AudioEngine(List<string> backgrounds, DeviceInformation outputDevice, decimal defaultVolume, decimal backOnEventVolume)
        {
            // The decimals are converted to floats and used as player volumes on a 0 to 1 scale.
            // For example, 0.8 for normal play and 0.3 while an event sound plays.
            _defaultVolume = (float)defaultVolume;
            _backOnEventVolume = (float)backOnEventVolume;

            _outputDevice = outputDevice;

            _background = new PlaybackGroupSystem(_defaultVolume, outputDevice, true);
            _background.AddToPlaylist(backgrounds);

            _foreground = new PlaybackGroupSystem(_defaultVolume, outputDevice, false);
            _foreground.PlaylistEnded += () =>
            {
                _background.SetVolume(_defaultVolume);
                ForegroundSoundEnded?.Invoke();
            };
        }

        public void StartBackground()
        {
            _background.Play();
        }

        public void PlayEventSound(string fileName)
        {
            if (fileName.Empty()) return;
            _background.SetVolume(_backOnEventVolume);
            // When the foreground is idle, its playlist is cleared first, so this file replaces
            // the old sounds. While the foreground is playing, the file is queued after them.
            _foreground.AddToPlaylist(fileName);
            if (_foreground.PlaybackState != PlaybackState.Playing)
                _foreground.Play();
        }

        public void PlayEventSound(List<string> fileNames, bool forced)
        {
            if (fileNames.Count == 0) return;
            _background.SetVolume(_backOnEventVolume);
            // When forced is set, a playing queue is paused through Stop(false), which still
            // allows later Play calls.
            if (_foreground.PlaybackState == PlaybackState.Playing && forced)
                _foreground.Stop(false);

            _foreground.AddToPlaylist(fileNames);
            if (_foreground.PlaybackState != PlaybackState.Playing)
                _foreground.Play();
        }

        public void StopAll()
        {
            // Passing true latches both groups, so later StartBackground or PlayEventSound calls
            // do nothing on this engine.
            _background?.Stop(true);
            _foreground?.Stop(true);
        }

        public void StopBackground()
        {
            _background?.Stop(false);
        }
    }
}
