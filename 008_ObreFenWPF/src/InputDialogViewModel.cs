/*
 * Supplies a title and message text for a simple input dialog; the answer comes back only through
 * the base DialogResult and OnClose.
 */
namespace ObreFen.WPF
{
    public class InputDialogViewModel : BaseModalViewModel
    {
        private string _title;
        private string _message;

        public string Title
        {
            get => _title;
            set => this.SetField(ref _title, value);
        }

        public string Message
        {
            get => _message;
            set => this.SetField(ref _message, value);
        }
    }
}
