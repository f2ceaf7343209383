/*
 * Shows an exception message in a dialog and empties the log's exception list whenever the dialog
 * closes, whichever button closed it.
 */
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class ExceptionDialogViewModel : BaseModalViewModel
    {
        private readonly FileLog _log;

        public ExceptionDialogViewModel(FileLog log)
        {
            _log = log;
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => this.SetField(ref _message, value);
        }

        protected override void BeforeClose(object commandParameter)
		{
            _log.ClearExceptions();
		}
	}
}
