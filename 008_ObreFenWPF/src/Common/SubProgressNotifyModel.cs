/*
 * Implements progress notification without any display. It stores the latest value and text and
 * turns value and cancel calls into events. The show and hide methods have no body.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public class SubProgressNotifyModel : IProgressNotifyModel
    {
        #region IProgressNotifyModel

        public int ProgressBarValue { get; set; }
        public string ProgressBarText { get; set; }

        public event Action ProgressBarCancelled;
        public event Action ProgressFinished;

        public void SetProgressBarValue(int value)
        {
            ProgressBarValue = value;
            // Any value of 100 or more counts as finished, so ProgressFinished fires on every such
            // call; setting 100 twice raises it twice.
            if (value >= 100)
            {
                ProgressFinished?.Invoke();
            }
        }

        public void SetProgressBarText(string value)
        {
            ProgressBarText = value;
        }

        public void ShowProgressBar(bool cancellable)
        {
        }

        public void CancelSubProgress()
        {
            // Only raises the event; the stored value and text are left as they were.
            ProgressBarCancelled?.Invoke();
        }

        public void ShowLoadingIndicator()
        {
        }

        public void HideLoadingIndicator()
        {
        }

        public void ShowLoadingIndicator(TimeSpan timeout)
        {
        }

        #endregion
    }
}
