/*
 * The start-up window that App shows while the back end starts. ProgressMessage is set from
 * worker threads, so the text is handed to the window's dispatcher.
 */
using System.Windows;

namespace ObreFen.WPF
{
    public partial class SplashScreenWindow : Window
    {
        private string _progressMessage;

        public SplashScreenWindow()
        {
            InitializeComponent();
        }

        public string ProgressMessage
        {
            get => _progressMessage;
            set
            {
                _progressMessage = value;
                Dispatcher.InvokeAsync(() => ProgressText.Text = value);
            }
        }
    }
}
