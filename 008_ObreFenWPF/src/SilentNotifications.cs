/*
 * Provide do-nothing implementations of the progress, notification and login interfaces, so code
 * paths that normally drive UI can run without showing anything. Show and hide calls return at
 * once, and progress setters only store the latest value and text. Message calls report success or
 * an undefined answer, and the login dialog returns a default credentials object.
 */
using ObreFen.Common;
using System;

namespace ObreFen.WPF
{
	/// <summary>
	/// A dummy implementation of the IProgressNotifyModel interface, which is silent.<br></br>
	/// Silent meaning: implemented so that no loading indicator or progress bar appears.
	/// </summary>
	public class SilentProgressNotifyModel : IProgressNotifyModel
	{
        /// <summary>
        /// Never raised here, because no progress bar exists for anyone to cancel.
        /// </summary>
        public event Action ProgressBarCancelled;
        public int ProgressBarValue { get; set; }
        public string ProgressBarText { get; set; }

        public void HideLoadingIndicator()
        {
        }

        public void SetProgressBarValue(int value)
        {
            // Stored without range checks and never displayed; the value stays readable through
            // the property.
            ProgressBarValue = value;
        }

        public void SetProgressBarText(string value)
        {
            ProgressBarText = value;
        }

        public void ShowLoadingIndicator()
        {
        }

        public void ShowLoadingIndicator(TimeSpan timeout)
        {
        }

        public void ShowProgressBar(bool cancellable)
        {
        }
	}

    public class SilentVisualNotificator : IVisualNotificator
    {
        public void HideModalOverlay()
        {
        }

        public void HideOkMessage()
        {
        }

        public void ShowModalOverlay()
        {
        }

        public void ShowOkMessage(string title, string message, bool copyable = false)
        {
        }

        /// <summary>
        /// Reports success immediately, so callers that would wait for the user continue at once.
        /// </summary>
        public IResult ShowOkMessageSync(string title, string message, bool copyable = false)
        {
            return Result.GenerateSuccess();
        }

        public YesNoDialogResult ShowYesNoMessage(YesNoDialogModel message)
        {
            // Returns Undefined rather than yes or no, so callers have to handle the case where no
            // answer was given.
            return YesNoDialogResult.Undefined;
        }
    }

    /// <summary>
    /// A dummy implementation of the ILoginReceiver interface, which is silent.<br></br>
	/// Silent meaning: implemented so that no login UI appears.<br></br>
    /// The login dialog only returns empty player credentials.<br></br>
    /// Can be used for background device actions where we need to behave like we have no user.
    /// </summary>
    public class SilentLoginReceiver : ILoginReceiver
    {
        public void HideLoginDialog()
        {
        }

        public GameServerLoginCredentials ShowLoginDialog(string title)
        {
            // Creates a new object with default values on each call; no input is collected.
            return new GameServerLoginCredentials();
        }
    }
}
