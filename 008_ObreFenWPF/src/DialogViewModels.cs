/*
 * View models of the app's general dialogs, each shown by ModalController through
 * ModalBaseViewModel; the Ok, Cancel, Yes and No commands of BaseModalViewModel close them.
 */
using System;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    /// <summary>
    /// Each setter goes through SetField of the base view model, as the other view models here do,
    /// so bound controls pick up a title or message set after the view model is built.
    /// </summary>
    public class OkDialogViewModel : BaseModalViewModel
    {
        private string _title;
        private string _message;
        private bool _canCopy;

        public string Title { get => _title; set => SetField(ref _title, value); }
        public string Message { get => _message; set => SetField(ref _message, value); }
        /// <summary>
        /// A plain switch for the view. Nothing in this class reads it.
        /// </summary>
        public bool CanCopy { get => _canCopy; set => SetField(ref _canCopy, value); }
    }

    /// <summary>
    /// The two button captions are values of the view model rather than fixed text. The same dialog
    /// can therefore label its answers to fit each question.
    /// </summary>
    public class YesNoDialogViewModel : BaseModalViewModel
    {
        private string _title;
        private string _message;
        private string _yesButtonCaption;
        private string _noButtonCaption;

        public string Title { get => _title; set => SetField(ref _title, value); }
        public string Message { get => _message; set => SetField(ref _message, value); }
        public string YesButtonCaption { get => _yesButtonCaption; set => SetField(ref _yesButtonCaption, value); }
        public string NoButtonCaption { get => _noButtonCaption; set => SetField(ref _noButtonCaption, value); }
    }

    /// <summary>
    /// Holds the dialog title together with the two fields the user types in. After the dialog
    /// closes, the entered values stay on this object.
    /// </summary>
    public class LoginDialogViewModel : BaseModalViewModel
    {
        private string _title;
        private string _userName;
        private string _password;

        public string Title { get => _title; set => SetField(ref _title, value); }
        public string UserName { get => _userName; set => SetField(ref _userName, value); }
        public string Password { get => _password; set => SetField(ref _password, value); }
    }

    /// <summary>
    /// LobbyViewModel shows and hides this indicator through ModalController around the slow start
    /// of a game.
    /// </summary>
    public class LoadingIndicatorDialogViewModel : BaseModalViewModel
    {
        private string _title;
        private bool _animationEnabled;

        public string Title { get => _title; set => SetField(ref _title, value); }
        public bool AnimationEnabled { get => _animationEnabled; set => SetField(ref _animationEnabled, value); }
    }

    /// <summary>
    /// ProgressBarValue is an int with no range applied here. The view decides how a value maps
    /// onto the circle.
    /// </summary>
    public class CircularProgressBarDialogViewModel : BaseModalViewModel
    {
        private bool _cancellable;
        private string _progressBarText;
        private int _progressBarValue;

        public bool Cancellable { get => _cancellable; set => SetField(ref _cancellable, value); }
        public string ProgressBarText { get => _progressBarText; set => SetField(ref _progressBarText, value); }
        public int ProgressBarValue { get => _progressBarValue; set => SetField(ref _progressBarValue, value); }
    }

    public class WebBrowserDialogViewModel : BaseModalViewModel
    {
        /// <summary>
        /// Holds the browser control itself rather than a bound value, so the dialog hosts the
        /// instance the caller placed here.
        /// </summary>
        public WebBrowser Browser { get; set; }

        public Action WebBrowserDialogCanceledCallback { get; set; }

        /// <summary>
        /// Runs as the dialog closes and reads DialogResult at that moment. False means the dialog
        /// ended without confirmation.
        /// </summary>
        protected override void BeforeClose(object commandParameter)
        {
            if (!DialogResult)
            {
                // Only an unconfirmed close calls back. With no callback set, the null-conditional
                // call does nothing.
                WebBrowserDialogCanceledCallback?.Invoke();
            }
        }
    }
}
