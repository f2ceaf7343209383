/*
 * One audio output channel of the sound engine (PlaybackGroupSystem): a playlist that is played,
 * stopped and turned up or down, and tells when its list ends or is stopped.
 */
using System;
using System.Collections.Generic;

namespace ObreFen.WPF
{
    public enum PlaybackState
    {
        Stopped,
        Playing
    }

    internal interface IPlaybackGroup
    {
        event Action PlaylistEnded;
        event Action PlaylistStopped;

        PlaybackState PlaybackState { get; }

        void AddToPlaylist(IEnumerable<string> files);
        void AddToPlaylist(string file);
        void SetVolume(float volume);
        void Play();
        void Stop(bool stopForever);
    }
}
