using System;

namespace ObreFen.Common
{
    /// <summary>Shows the user that a long operation runs: a loading indicator or a progress bar.</summary>
    public interface IProgressNotifyModel
    {
        event Action ProgressBarCancelled;
        void ShowLoadingIndicator();
        void ShowLoadingIndicator(TimeSpan timeout);
        void HideLoadingIndicator();
        void ShowProgressBar(bool cancellable);
        void SetProgressBarValue(int value);
        void SetProgressBarText(string value);
    }

    /// <summary>Asks the user for game server credentials.</summary>
    public interface ILoginReceiver
    {
        GameServerLoginCredentials ShowLoginDialog(string title);
    }

    /// <summary>Ids of the files a device slot holds that callers run by name.</summary>
    public enum FileName : uint
    {
        /// <summary>Sound the weapon plays so it can be found.</summary>
        FindTag = 1
    }
}
