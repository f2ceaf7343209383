/*
 * A progress notifier that shows nothing, for work that runs without a dialog.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class EmptyProgressNotifyModel : IProgressNotifyModel
    {
        public static EmptyProgressNotifyModel Instance { get; } = new EmptyProgressNotifyModel();

        public event Action ProgressBarCancelled;
        public void ShowLoadingIndicator() { }
        public void ShowLoadingIndicator(TimeSpan timeout) { }
        public void HideLoadingIndicator() { }
        public void ShowProgressBar(bool cancellable) { }
        public void SetProgressBarValue(int value) { }
        public void SetProgressBarText(string value) { }
    }
}
