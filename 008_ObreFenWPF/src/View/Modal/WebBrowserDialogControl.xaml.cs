/*
 * Hosts ModalController's one shared WebBrowser while a sign-in page shows. On unload the browser
 * is let go, so the next dialog can host the same browser.
 */
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public partial class WebBrowserDialogControl : UserControl
    {
        public WebBrowserDialogControl()
        {
            InitializeComponent();
            Unloaded += (s, e) => BrowserHost.Content = null;
        }
    }
}
