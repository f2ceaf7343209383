/*
 * Lobby view that moves keyboard focus to its start/stop button whenever it becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObreFen.WPF
{
    /// <summary>
    /// Interaction logic for LobbyControl.xaml
    /// </summary>
    public partial class LobbyControl : UserControl
    {
        public LobbyControl()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Focusing is deferred to Render priority so it runs after the pending visibility
                // and layout work instead of inside this event.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Keyboard.Focus(StartStopButton);
                }), DispatcherPriority.Render);
            }
        }
    }
}
