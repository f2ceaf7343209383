/*
 * One screen in NavigationController's registry: the control, its view model, the title key the
 * main window shows, and flags telling which special screen it is. Bind sets the view model as the
 * control's DataContext on the UI thread; Unbind clears it.
 */
using System;
using System.Windows.Controls;

namespace ObreFen.WPF
{
    public class NavigationModel
    {
        public NavigationModel(UserControl control, NavigationViewModel viewModel, string titleLocalizationKey,
            bool isLoginView = false, bool isLobbyView = false, bool isMainMenuView = false, bool isSystemSettingsView = false,
            bool isApplicationSettings = false, bool isScenarioView = false, bool isScenarioEditView = false, bool isRegisterView = false)
        {
            Control = control;
            ViewModel = viewModel;
            TitleLocalizationKey = titleLocalizationKey;
            IsLoginView = isLoginView;
            IsLobbyView = isLobbyView;
            IsMainMenuView = isMainMenuView;
            IsSystemSettingsView = isSystemSettingsView;
            IsApplicationSettings = isApplicationSettings;
            IsScenarioView = isScenarioView;
            IsScenarioEditView = isScenarioEditView;
            IsRegisterView = isRegisterView;
        }

        public Type Type => Control.GetType();
        public UserControl Control { get; set; }
        public NavigationViewModel ViewModel { get; set; }
        public string TitleLocalizationKey { get; }
        public bool IsLoginView { get; }
        public bool IsLobbyView { get; }
        public bool IsMainMenuView { get; }
        public bool IsSystemSettingsView { get; }
        public bool IsApplicationSettings { get; }
        public bool IsScenarioView { get; }
        public bool IsScenarioEditView { get; }
        public bool IsRegisterView { get; }

        public void Bind() => SyncNotifyExtension.InvokeInUIThread(() => Control.DataContext = ViewModel, wait: true);

        public void Unbind() => SyncNotifyExtension.InvokeInUIThread(() => Control.DataContext = null, wait: true);
    }
}
