/*
 * The main window: a caption bar (back, title, clock, settings, exceptions, window buttons), the
 * screen host NavigationController fills, and the modal layer on top. Loading opens the first
 * screen; closing asks MainViewModel.AppCloseConfirmation first. Keys go to the open dialog, else
 * Enter and Backspace (outside text boxes) go to the screen's navigation.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shell;
using ObreFen.Common;
using ObreFen.Service;

namespace ObreFen.WPF
{
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;
        /// <summary>
        /// Set once the close confirmation approves, so that the second Close call passes through
        /// OnClosing without asking again.
        /// </summary>
        private bool _closeConfirmed;

        public MainWindow(FileLog log, IObreFenService service)
        {
            InitializeComponent();
            _viewModel = new MainViewModel(MainContent.grMainContent, log, service);
            DataContext = _viewModel;
            var chrome = new WindowChrome { ResizeBorderThickness = new Thickness(6), GlassFrameThickness = new Thickness(0) };
            // The caption height is bound to the view model rather than fixed, so the draggable
            // caption area follows MainViewModel.WindowChromeCaptionHeight.
            BindingOperations.SetBinding(chrome, WindowChrome.CaptionHeightProperty, new Binding(nameof(MainViewModel.WindowChromeCaptionHeight)) { Source = _viewModel });
            WindowChrome.SetWindowChrome(this, chrome);
            Loaded += async (s, e) => await _viewModel.Initialize();
            StateChanged += (s, e) =>
            {
                // Only the maximized state hides the caption buttons; normal and minimized states
                // show them.
                if (WindowState == WindowState.Maximized) _viewModel.HideCaptionButtons();
                else _viewModel.ShowCaptionButtons();
            };
            KeyDown += OnKeyDown;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_closeConfirmed)
            {
                return;
            }
            // The confirmation is asynchronous, so this close is always cancelled first. If the
            // confirmation approves, the flag is set and Close is queued again, and that call
            // returns early above. If it declines, the window stays open.
            e.Cancel = true;
            Dispatcher.InvokeAsync(async () => await _viewModel.AppCloseConfirmation(canClose =>
            {
                if (canClose)
                {
                    _closeConfirmed = true;
                    Dispatcher.InvokeAsync(Close);
                }
            }));
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While any dialog is open, every key goes only to the modal layer and never reaches
            // screen navigation.
            if (ModalController.Instance.IsModalOpen)
            {
                _viewModel.ModalBaseViewModel.KeyPressed(e.Key);
                return;
            }
            // Text and password boxes keep Enter and Backspace for editing.
            if (Keyboard.FocusedElement is TextBox || Keyboard.FocusedElement is PasswordBox)
            {
                return;
            }
            // Enter does nothing while a device is being replaced; Backspace still navigates back.
            if (e.Key == Key.Enter && !_viewModel.IsReplacingDevice)
            {
                _viewModel.NavigateByEnterDependingOnCurrentView();
            }
            else if (e.Key == Key.Back || e.Key == Key.BrowserBack)
            {
                _viewModel.NavigateBack();
            }
        }

        private void MinimizeClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void MaximizeClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Maximized;

        private void CloseClick(object sender, RoutedEventArgs e) => Close();
    }
}
