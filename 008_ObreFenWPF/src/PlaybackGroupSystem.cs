/*
 * Plays a list of local audio files through one MediaPlayer, optionally repeating, and reports
 * when the last item finishes. The player's state changes are tracked so that a move from Playing
 * to Paused on the last item raises PlaylistEnded. AddToPlaylist creates the list on first use and
 * replaces its items whenever the player is not playing. Stop(true) blocks Play until Stop(false)
 * is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Enumeration;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace ObreFen.WPF
{
    internal class PlaybackGroupSystem : IPlaybackGroup
    {
        private readonly float _defaultVolume;
        private readonly DeviceInformation _outputDevice;
        private readonly bool _repeat;

        private MediaPlayer _output;
        private MediaPlaybackList _playList;
        private bool _externalStop;
        private MediaPlaybackState _prevState;

        public event Action PlaylistEnded;
        public event Action PlaylistStopped;

        /// <summary>
        /// Paused, buffering, opening and no-source states all report as Stopped.
        /// </summary>
        public PlaybackState PlaybackState => _output.PlaybackSession.PlaybackState != MediaPlaybackState.Playing ? PlaybackState.Stopped : PlaybackState.Playing;

        public PlaybackGroupSystem(float defaultVolume, DeviceInformation outputDevice, bool repeat)
        {
            _defaultVolume = defaultVolume;
            _outputDevice = outputDevice;
            _repeat = repeat;

            _output = new MediaPlayer();
            // With no device given, the player keeps the system default output.
            if (_outputDevice != null)
            {
                _output.AudioDevice = _outputDevice;
            }
            _output.Volume = defaultVolume;

            _output.PlaybackSession.PlaybackStateChanged += PlaybackSession_PlaybackStateChanged;
            _prevState = _output.PlaybackSession.PlaybackState;
        }

        private void PlaybackSession_PlaybackStateChanged(MediaPlaybackSession sender, object args)
        {
            // The end of the list is read as a change from Playing to Paused while the last item
            // is current; with three items that is index 2. A Stop during the last item also
            // matches this test.
            if (sender.PlaybackState == MediaPlaybackState.Paused && _prevState == MediaPlaybackState.Playing)
            {
                if ((ulong)_playList.CurrentItemIndex == (ulong)_playList.Items.Count - 1)
                {
                    PlaylistEnded?.Invoke();
                }
            }
            _prevState = sender.PlaybackState;
        }


        public void AddToPlaylist(IEnumerable<string> files)
        {
            if (_playList == null)
            {
                _playList = new MediaPlaybackList();
                _playList.AutoRepeatEnabled = _repeat;
                _output.Source = _playList;
            }
            else if(_output.PlaybackSession.PlaybackState != MediaPlaybackState.Playing)
            {
                _playList.Items.Clear();
            }

            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    // Each file must be an absolute path for Uri to accept it. Files not found on
                    // disk are skipped without notice.
                    var newItem = new MediaPlaybackItem(MediaSource.CreateFromUri(new Uri(file)));
                    _playList.Items.Add(newItem);
                }
            }
        }

        public void AddToPlaylist(string file)
        {
            var fileArray = new List<string> { file };
            AddToPlaylist(fileArray);
        }

        public void SetVolume(float volume)
        {
            _output.Volume = volume;
        }

        public void Play()
        {
            if (_externalStop)
                return;
            if (_output.PlaybackSession.PlaybackState != MediaPlaybackState.Playing)
            {
                _output.Play();
            }
        } 

        public void Stop(bool stopForever)
        {
            // Pausing keeps the playback position. Passing true latches the block on Play, and
            // false clears it.
            _externalStop = stopForever;
            _output?.Pause();
            PlaylistStopped?.Invoke();
        }
    }
}
