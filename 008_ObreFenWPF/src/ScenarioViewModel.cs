/*
 * Loads system and custom scenarios from the service on a background task and keeps them in three
 * lists: all, system and custom. ScenarioItems is rebuilt from one of those lists according to
 * ScenarioTypeIndex. The copy, delete and lobby commands are enabled only while a scenario is
 * selected. Copying adds the new item to the custom and all lists, and deleting removes it from
 * them after confirmation and a successful service call. A language change clears the lists and
 * reloads them in the new language, reselecting the previous scenario by code, and leaving the
 * page passes the selection to the callback from the navigation arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;

namespace ObreFen.WPF;

public class ScenarioViewModel : NavigationViewModel
{
    private readonly IObreFenService _service;
    /// <summary>
    /// Built by concatenating the system and custom lists into a new list, so adding to or removing
    /// from it leaves the other two lists unchanged, although the items themselves are shared.
    /// </summary>
    private List<ScenarioItemViewModel> _scenarioAllItems;
    private List<ScenarioItemViewModel> _scenarioCustomItems;

    private List<ScenarioItemViewModel> _scenarioOriginalItems;

    private WpfObservableRangeCollection<ScenarioItemViewModel> _scenarioItems = new();

    private ScenarioNavigationArguments _scenarioNavigationArguments;
    private ScenarioItemViewModel _selectedScenario;
    /// <summary>
    /// Selects the source list: 0 all, 1 system, 2 custom; any other value leaves ScenarioItems as
    /// it was.
    /// </summary>
    private int _scenarioTypeIndex;

    public ScenarioViewModel(NavigationController navigationController, IObreFenService service) : base(
        navigationController)
    {
        this._service = service;

        NavigateLobbyCommand = new RelayCommand(o => { NavigateLobby(); }, x => SelectedScenario != null);
        ScenarioDoubleClickCommand =
            new RelayCommand(o => { NavigateLobby(o); }, x => SelectedScenario != null);
        CopyScenarioCommand = new RelayCommand(o => CopyScenario(), x => SelectedScenario != null);
        DeleteScenarioCommand = new RelayCommand(o => DeleteScenario(), x => SelectedScenario != null);

        // Subscribes to language changes first, then starts the initial load in the current
        // language.
        LocalizationChangedWeakEventManager.AddHandler(LanguageManager.Instance, OnLocalizationChanged);
        var locale = LanguageManager.Instance.CurrentLanguage.Name;
        FillScenarios(ModalController.Instance, locale);
    }

    /// <summary>
    /// Leaves the service, the commands and the scenario lists unset.
    /// </summary>
    public ScenarioViewModel() : base(null)
    {
    }

    public RelayCommand CopyScenarioCommand { get; set; }
    public RelayCommand NavigateLobbyCommand { get; set; }
    public RelayCommand DeleteScenarioCommand { get; set; }
    public RelayCommand ScenarioDoubleClickCommand { get; set; }
   
    /// <summary>
    /// Needs the system and custom lists to exist already, and assigns _scenarioItems directly
    /// rather than through ScenarioItems, so no change notification is raised.
    /// </summary>
    private void FillTestScenarios()
    {
        _scenarioOriginalItems.Add(CreateTestScenario("CAPTURE THE FLAG",
            "pack://application:,,,/Resources/Images/Scenario/CaptureTheFlag.png"));
        _scenarioOriginalItems.Add(CreateTestScenario("TEAM DEATHMATCH",
            "pack://application:,,,/Resources/Images/Scenario/TeamDeathMatch.png"));
        _scenarioOriginalItems.Add(CreateTestScenario("DEATHMATCH",
            "pack://application:,,,/Resources/Images/Scenario/DeathMatch.png"));
        _scenarioOriginalItems.Add(CreateTestScenario("POINT CAPTURE",
            "pack://application:,,,/Resources/Images/Scenario/PointCapture.png"));
        _scenarioOriginalItems.Add(CreateTestScenario("ZOMBIE",
            "pack://application:,,,/Resources/Images/Scenario/Zombie.png"));

        _scenarioCustomItems.Add(CreateTestScenario("CUSTOM SCENARIO #1",
            "pack://application:,,,/Resources/Images/Scenario/CaptureTheFlag.png"));
        _scenarioCustomItems.Add(CreateTestScenario("CUSTOM SCENARIO #2",
            "pack://application:,,,/Resources/Images/Scenario/TeamDeathMatch.png"));
        _scenarioCustomItems.Add(CreateTestScenario("CUSTOM SCENARIO #3",
            "pack://application:,,,/Resources/Images/Scenario/DeathMatch.png"));
        _scenarioCustomItems.Add(CreateTestScenario("CUSTOM SCENARIO #4",
            "pack://application:,,,/Resources/Images/Scenario/PointCapture.png"));
        _scenarioCustomItems.Add(CreateTestScenario("CUSTOM SCENARIO #5",
            "pack://application:,,,/Resources/Images/Scenario/Zombie.png"));

        _scenarioItems =
            new WpfObservableRangeCollection<ScenarioItemViewModel>(_scenarioOriginalItems.Concat(_scenarioCustomItems));
    }

    private ScenarioItemViewModel CreateTestScenario(string name, string imagePath)
        => new(_navigationController, ScenarioDataContract.CreateTest(name, imagePath), _service);

    private void FillScenarios(IProgressNotifyModel progress, string localizationCode, string selectedScenarioCode = "")
    {
        // Runs the whole load on the thread pool, and any exception is handled by the faulted-only
        // continuation below.
        Task.Run(async () =>
        {
            var systemScenarios = await _service.GetSystemScenarios(localizationCode);

            // Falls back to the US list when the requested language has no system scenarios, for
            // example an empty result for "de" leads to a second request with LangType.US.
            if (!systemScenarios.Any() && localizationCode != LangType.US) 
                systemScenarios = await _service.GetSystemScenarios(LangType.US);
            
            // Items with the code "RoyalBattle" are left out of the system list, and the custom
            // list drops them before wrapping.
            _scenarioOriginalItems = systemScenarios.Select(x => new ScenarioItemViewModel(_navigationController, x, _service)).Where(x => x.Code != "RoyalBattle").ToList();
            var customScenarios = await _service.GetCustomScenarios(localizationCode);
            _scenarioCustomItems = customScenarios.Where(x => x.Code != "RoyalBattle").Select(
                x => new ScenarioItemViewModel(_navigationController, x, _service)).ToList();
            _scenarioAllItems = _scenarioOriginalItems.Concat(_scenarioCustomItems).Where(x => x.Code != "RoyalBattle" || (x.Code == "RoyalBattle" && !x.IsSystem)).ToList();

            // Rebuilds the view and selects its first item, which the lines below may then
            // replace.
            UpdateScenarioList();

            if (string.IsNullOrEmpty(selectedScenarioCode))
                SelectedScenario = _scenarioItems.FirstOrDefault();
            else
                SelectedScenario = _scenarioItems.FirstOrDefault(x => x.Code == selectedScenarioCode);
        }).ContinueWith(t =>
        {
            // Logs the base exception and shows its message in an error dialog.
            LogManager.ServerLog.Exception(t.Exception.GetBaseException());
            ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, t.Exception.GetBaseException().Message);
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    public WpfObservableRangeCollection<ScenarioItemViewModel> ScenarioItems
    {
        get => _scenarioItems;
        set => SetField(ref _scenarioItems, value);
    }

    private void AddCustomScenario(ScenarioItemViewModel scenario)
    {
        // The system list is not touched, so with ScenarioTypeIndex 1 the new item is selected but
        // not in the rebuilt ScenarioItems.
        _scenarioCustomItems.Add(scenario);
        _scenarioAllItems.Add(scenario);
        UpdateScenarioList();
        SelectedScenario = scenario;
    }

    private void DeleteCustomScenario(ScenarioItemViewModel scenario)
    {
        // Removes the item from the custom and all lists wherever it is present; the system list
        // is unchanged.
        if (_scenarioCustomItems.Contains(scenario)) _scenarioCustomItems.Remove(scenario);
        if (_scenarioAllItems.Contains(scenario)) _scenarioAllItems.Remove(scenario);

        UpdateScenarioList();
        // Overrides the first-item selection made by UpdateScenarioList with the last item, or
        // null if the view is empty.
        SelectedScenario = ScenarioItems.LastOrDefault();
    }

    public ScenarioItemViewModel SelectedScenario
    {
        get => _selectedScenario;
        set => SetField(ref _selectedScenario, value);
    }

    public int ScenarioTypeIndex
    {
        get => _scenarioTypeIndex;
        set
        {
            // The list is rebuilt after every assignment, even when the value is unchanged.
            SetField(ref _scenarioTypeIndex, value);
            UpdateScenarioList();
        }
    }

    private void UpdateScenarioList()
    {
        // Creates a new collection on each call instead of editing the current one, so the binding
        // sees a replaced ScenarioItems.
        switch (_scenarioTypeIndex)
        {
            case 0: ScenarioItems = new WpfObservableRangeCollection<ScenarioItemViewModel>(_scenarioAllItems); break;
            case 1: ScenarioItems = new WpfObservableRangeCollection<ScenarioItemViewModel>(_scenarioOriginalItems); break;
            case 2: ScenarioItems = new WpfObservableRangeCollection<ScenarioItemViewModel>(_scenarioCustomItems); break;
        }
        
        // Resets the selection to the first item of the new view, or null when it is empty.
        SelectedScenario = ScenarioItems.FirstOrDefault();
    }

    public override void Navigated(INavigationArguments navigationArguments)
    {
        // Other argument types are ignored and the previously stored arguments stay in place.
        if (navigationArguments is not ScenarioNavigationArguments args) return;
        _scenarioNavigationArguments = args;
    }

    public override void NavigatedFrom()
    {
        // The callback runs only when arguments were stored and a scenario is selected.
        if (_scenarioNavigationArguments != null && SelectedScenario != null)
            _scenarioNavigationArguments.SelectedScenario?.Invoke(SelectedScenario);
    }

    public void NavigateLobby() => NavigateLobby(SelectedScenario);

    public void NavigateLobby(object scenario)
    {
        // Receives the double-click parameter; anything that is not a scenario item is ignored.
        if (scenario is not ScenarioItemViewModel item) return;
        _navigationController.NavigateLobby(new LobbyNavigationArguments(item));
    }

    private async Task CopyScenario()
    {
        // Awaits the copy made by the selected item, then adds it as a custom scenario and selects
        // it.
        var scenario = await SelectedScenario.CopyItem();
        AddCustomScenario(scenario);
    }

    private void DeleteScenario()
    {
        var scenario = SelectedScenario;
        // System scenarios are refused with a message before any confirmation is asked.
        if (scenario.IsSystem)
        {
            ModalController.Instance.ShowLocalizedOkMessage(
                "DeleteScenarioTitle",
                "CannotDeleteSystemScenario");
            return;
        }

        Task.Run(async () =>
        {
            var dialogResult = ModalController.Instance.ShowLocalizedYesNoMessage(
                "DeleteScenarioTitle",
                "DeleteScenarioConfirmation", scenario.DisplayName);

            if (dialogResult != YesNoDialogResult.Yes)
                return;

            // Deletes by Id on the service; the local lists change only when the result is Ok,
            // otherwise nothing else happens.
            var result = await _service.ScenarioDelete(scenario.Id);

            if (result.Ok) DeleteCustomScenario(scenario);
        });
    }

    private void OnLocalizationChanged(object sender, LocalizationEventArgs eventArgs)
    {
        // The code is read before the lists are cleared, so the reload can reselect the same
        // scenario in the new language.
        var selectedScenarioCode = SelectedScenario?.Code;

        CleanScenarios();

        FillScenarios(ModalController.Instance, eventArgs.CultureInfo.Name, selectedScenarioCode);
    }

    // The items are not disposed: the lobby and the session hub may hold one, and Dispose clears its parameters and roles.
    private void CleanScenarios()
    {
        // The system list is not cleared here; FillScenarios replaces it with a new list on
        // reload.
        _scenarioAllItems.Clear();
        _scenarioCustomItems.Clear();
        _scenarioItems.Clear();
    }
}
