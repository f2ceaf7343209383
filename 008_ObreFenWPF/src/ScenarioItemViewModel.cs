/*
 * Wraps one scenario record for the WPF views. Read-only members pass through to the wrapped
 * contract, while FillModel copies the display name, image path, description, roles and parameters
 * into editable view-model state. The constructor wires the commands and calls FillModel.
 * Navigated asks the service whether the record changed since UpdatedAt and reloads it if so, and
 * NavigatedFrom starts a background save whose task is kept in the static Saving property. The
 * finish-condition parameter controls whether the target role and the two frag-count parameters
 * are visible, and role change handlers keep at most one role marked as the scenario default.
 */
#region Using Directives

using ObreFen.Common;
using ObreFen.Service;
using ObreFen.WPF.Common;
using ObreFen.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

#endregion

namespace ObreFen.WPF
{
    public class ScenarioItemViewModel : NavigationViewModel, IScenarioDataContract
    {
        #region Private Properties

        /// <summary>
        /// The wrapped record; CheckUpdates and ResetScenarioRoles replace it, so pass-through
        /// members such as Id and UpdatedAt follow the newest copy.
        /// </summary>
        private IScenarioDataContract _scenarioItem;
        private readonly IObreFenService _service;
        private string _displayName;
        private string _imagePath;
        /// <summary>
        /// Role view models built from the record, each subscribed to OnRolePropertyChanged;
        /// FillModel builds this and _rolesModel from the same list.
        /// </summary>
        private WpfObservableRangeCollection<PlayerRoleViewModel> _roles;
        private PlayerRolesFlipViewModel _rolesModel;
        /// <summary>
        /// Static, so the avatar list is loaded on the first read of ScenarioImages and then shared
        /// by every instance; UploadImage appends to it.
        /// </summary>
        private static WpfObservableRangeCollection<string> _scenarioImages;
        private string _description;

        /// <summary>
        /// Scenario codes that IsCsLikeScenario matches against Code by exact, case-sensitive
        /// string equality.
        /// </summary>
        public static string[] CS_LIKE_SCENARIO_CODE = new string[] { "CounterStrike", "Phygital" };

        #endregion Private Properties

        #region Commands

        public RelayCommand NavigateEditScenarioCommand { get; set; }
        public RelayCommand NavigateLobbyCommand { get; set; }
        public RelayCommand CopyRoleCommand { get; set; }
        public RelayCommand DeleteRoleCommand { get; set; }
        public RelayCommand ResetRolesCommand { get; set; }
        public RelayCommand UploadScenarioImageCommand { get; set; }

        #endregion Commands

        #region Public Properties

        /// <summary>
        /// Computed on each read by GetTeamsCount; 0 when there is no record or no TeamsCount
        /// parameter.
        /// </summary>
        public int TeamsCount => GetTeamsCount();

        /// <summary>
        /// Identification of the record. This property is reserved as primary key in database.
        /// </summary>
        public int Id => _scenarioItem.Id;

        /// <summary>
        /// Game code.
        /// </summary>
        public string Code => _scenarioItem.Code;

        /// <summary>
        /// Record is read only property.
        /// </summary>
        public bool IsReadOnly => _scenarioItem.IsReadOnly;

        /// <summary>
        /// The scenario is system sample property.
        /// </summary>
        public bool IsSystem => _scenarioItem.IsSystem;

        /// <summary>
        /// Localization key for scenario name.
        /// </summary>
        public string LocalizationCode { get; private set; }

        /// <summary>
        /// Defines royal battle property.
        /// </summary>
        public bool IsRoyalBattle => _scenarioItem.IsRoyalBattle;

        /// <summary>
        /// Defines scenario is CS like
        /// </summary>
        public bool IsCsLikeScenario => CS_LIKE_SCENARIO_CODE.Any(x => x == _scenarioItem.Code);

        public bool ShuffleSounds => _scenarioItem.ShuffleSounds;

        public DateTime UpdatedAt => _scenarioItem.UpdatedAt;

        /// <summary>
        /// The editor's last save, started on a pool thread as the editor is left.
        /// </summary>
        public static Task Saving { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Get scenario parameter in shared collection.
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public IParameterContractBase this[uint identity] => !_parametersByIdentity.ContainsKey(identity) ? null : _parametersByIdentity[identity];

        /// <summary>
        /// Shared parameters collection.
        /// </summary>
        public IEnumerable<IParameterContractBase> Parameters => _parametersByIdentity.Values;

        #endregion Public Properties

        #region Private Fields

        /// <summary>
        /// Keyed by parameter type id and replaced by GenerateParameters on each FillModel;
        /// Parameters and the indexer read it, and the indexer returns null for an unknown key.
        /// </summary>
        private Dictionary<uint, IParameterContractBase> _parametersByIdentity = new Dictionary<uint, IParameterContractBase>();

        /// <summary>
        /// FillDependencies subscribes to this parameter; its value decides the visibility of the
        /// three fields below, each of which stays null when the scenario lacks it.
        /// </summary>
        private IParameterContract<GameFinishConditionType> _finishConditionParam;
        private IParameterViewModelBase _playerFragsPointParam;
        private IParameterViewModelBase _teamFragsPointParam;
        private PlayerRoleViewModel _targetRole;
        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Passes no navigation controller and assigns no record, service or commands.
        /// </summary>
        public ScenarioItemViewModel() : base(null)
        {
        }

        public ScenarioItemViewModel(NavigationController navigationController, IScenarioDataContract scenarioItem, IObreFenService service) : base(navigationController)
        {
            _scenarioItem = scenarioItem;
            _service = service;

            // The editor is given this instance itself, so edits land on the object whose
            // NavigatedFrom later saves them.
            NavigateEditScenarioCommand = new RelayCommand(o =>
            {
                _navigationController.NavigateEditScenario(this);
            });

            NavigateLobbyCommand = new RelayCommand(x =>
            {
                NavigateLobby();
            });
            CopyRoleCommand = new RelayCommand(x =>
            {
                CopyPlayerRole();
            });
            DeleteRoleCommand = new RelayCommand(x =>
            {
                DeletePlayerRole();
            });
            ResetRolesCommand = new RelayCommand(x =>
            {
                ResetScenarioRoles();
            });
            UploadScenarioImageCommand = new RelayCommand(x =>
            {
                UploadImage();
            });

            // Runs last because it reads _scenarioItem set above and raises the change
            // notifications for the copied fields.
            FillModel();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Set through SetField so bound views are notified; FillModel writes the backing field
        /// directly and raises the notification itself.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => SetField(ref _displayName, value);
        }

        public string ImagePath
        {
            get => _imagePath;
            set => SetField(ref _imagePath, value);
        }

        public IEnumerable<IPlayerRoleDataContract> Roles => _roles;

        public PlayerRolesFlipViewModel RolesModel => _rolesModel;

        public static WpfObservableRangeCollection<string> ScenarioImages => _scenarioImages ?? (_scenarioImages = new WpfObservableRangeCollection<string>(ScenarioAvatarHelper.Instance.GetAvatarsAvailableList()));

        public string Description
        {
            get => _description;
            set => SetField(ref _description, value);
        }

        #endregion

        #region Public Methods

        public override void Navigated(INavigationArguments navigationArguments)
        {
            CheckUpdates();
        }

        public override void NavigatedFrom()
        {
            SaveScenario();
        }

#pragma warning disable S3168 // "async" methods should not return "void"
        /// <summary>
        /// Compares the stored UpdatedAt with the service; only when it reports a change is the
        /// record refetched by Id and LocalizationCode and the model rebuilt. Parameters and
        /// ScenarioImages are raised here because FillModel does not raise them.
        /// </summary>
        private async void CheckUpdates()
        {
            if (await _service.CheckScenarioUpdated(_scenarioItem.Id, _scenarioItem.UpdatedAt))
            {
                _scenarioItem = await _service.GetScenario(Id, LocalizationCode);
                FillModel();
                OnPropertyChanged("Parameters");
                OnPropertyChanged("ScenarioImages");
            }
        }
#pragma warning restore S3168 // "async" methods should not return "void"

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Maps each record parameter through ParametersMapper with protocol V11_1, skipping one
        /// whose identification is already a key and dropping any the mapper returns null for. A
        /// new dictionary replaces the old one instead of clearing it.
        /// </summary>
        private void GenerateParameters()
        {
            var parameters = _scenarioItem.Parameters.ToList();

            _parametersByIdentity = new Dictionary<uint, IParameterContractBase>();

            foreach (var param in parameters)
            {
                if (!_parametersByIdentity.ContainsKey((uint)param.ParameterIdentification))
                {
                    var paramVM = ParametersMapper.Map(param, ProtocolVersion.V11_1);
                    if (paramVM != null)
                    {
                        _parametersByIdentity.Add(param.TypeDescr.Id, paramVM);
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are removed from the previous roles first so discarded role view models cannot
        /// call OnRolePropertyChanged, which would iterate the new _roles.
        /// </summary>
        private void FillModel()
        {
            if (_roles != null && _roles.Any())
            {
                foreach (var role in _roles)
                {
                    role.PropertyChanged -= OnRolePropertyChanged;
                }
            }
            // Backing fields are assigned directly, so no notification fires until the batch of
            // OnPropertyChanged calls at the end.
            LocalizationCode = _scenarioItem.LocalizationCode;
            _displayName = _scenarioItem.DisplayName;
            _imagePath = _scenarioItem.ImagePath;
            _description = _scenarioItem.Description;
            var rolesListVm = _scenarioItem.Roles.Select(x => new PlayerRoleViewModel(x)).ToList();
            _roles = new WpfObservableRangeCollection<PlayerRoleViewModel>(rolesListVm, true);
            if (_roles != null && _roles.Any())
            {
                foreach (var role in _roles)
                {
                    role.PropertyChanged += OnRolePropertyChanged;
                }
            }
            _rolesModel = new PlayerRolesFlipViewModel(rolesListVm);

            // Order matters: FillDependencies looks up parameters in the dictionary built here and
            // the target role in _roles, so both must be rebuilt first.
            GenerateParameters();

            FillDependencies();

            OnPropertyChanged("DisplayName");
            OnPropertyChanged("ImagePath");
            OnPropertyChanged("Description");
            OnPropertyChanged("Roles");
            OnPropertyChanged("RolesModel");
        }

        /// <summary>
        /// Detaches from the previous finish-condition parameter before looking up the new one, so
        /// a replaced parameter no longer drives visibility.
        /// </summary>
        private void FillDependencies()
        {
            if (_finishConditionParam != null)
            {
                _finishConditionParam.ValueChanged -= FinishParam_ValueChanged;
            }
            _finishConditionParam = Parameters.FirstOrDefault(x => x.ParameterIdentification == ParameterIdentification.GameFinishConditionType) as IParameterContract<GameFinishConditionType>;
            _playerFragsPointParam = Parameters.FirstOrDefault(x => x.ParameterIdentification == ParameterIdentification.FragsPlayerCount) as IParameterViewModelBase;
            _teamFragsPointParam = Parameters.FirstOrDefault(x => x.ParameterIdentification == ParameterIdentification.FragsTeamCount) as IParameterViewModelBase;
            _targetRole = _roles.FirstOrDefault(x => x.Code == PlayerRoleType.Target.ToString());

            // Applying the current value before subscribing sets the initial visibility even if
            // the value never changes afterwards.
            FinishParam_ValueChanged(_finishConditionParam);
            _finishConditionParam.ValueChanged += FinishParam_ValueChanged;
        }

        /// <summary>
        /// Each target is shown when its flag is set and hidden otherwise, and a null target is
        /// left alone. For example, PlayerTarget | FragsPlayer shows the target role and player
        /// frags and hides team frags.
        /// </summary>
        private void FinishParam_ValueChanged(IParameterContractBase source)
        {
            var finishCondition = (source as IParameterContract<GameFinishConditionType>).Value;
            if (finishCondition.HasFlag(GameFinishConditionType.PlayerTarget) && _targetRole != null)
            {
                _targetRole.IsVisible = true;
            }
            else if (_targetRole != null)
            {
                _targetRole.IsVisible = false;
            }
            if (finishCondition.HasFlag(GameFinishConditionType.FragsPlayer) && _playerFragsPointParam != null)
            {
                _playerFragsPointParam.IsVisible = true;
            }
            else if (_playerFragsPointParam != null)
            {
                _playerFragsPointParam.IsVisible = false;
            }
            if (finishCondition.HasFlag(GameFinishConditionType.FragsTeam) && _teamFragsPointParam != null)
            {
                _teamFragsPointParam.IsVisible = true;
            }
            else if (_teamFragsPointParam != null)
            {
                _teamFragsPointParam.IsVisible = false;
            }
        }

        /// <summary>
        /// Keeps a single default role: when one role becomes default, every role with a different
        /// Id is cleared. Each clearing re-enters this handler but returns at the early check
        /// because the new value is false.
        /// </summary>
        private void OnRolePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlayerRoleViewModel.IsScenarioDefaultRole))
            {
                var senderRole = (PlayerRoleViewModel)sender;
                if (!senderRole.IsScenarioDefaultRole)
                {
                    return;
                }
                foreach (var role in _roles)
                {
                    if (role.Id != senderRole.Id)
                    {
                        role.IsScenarioDefaultRole = false;
                    }
                }
            }
        }

        /// <summary>
        /// Passes this instance in the lobby arguments; public so it can be called apart from
        /// NavigateLobbyCommand.
        /// </summary>
        public void NavigateLobby()
        {
            _navigationController.NavigateLobby(new LobbyNavigationArguments(this));
        }

        /// <summary>
        /// Runs on a pool thread and stores the task in the static Saving so other code can await
        /// the latest save; each call replaces the reference. Read-only records are skipped;
        /// otherwise the scenario is sent first, then each role from RolesModel one after another.
        /// </summary>
        private void SaveScenario()
        {
#pragma warning disable S4206 // Task.Run() or Task.Factory.StartNew() should not return "null"
            Saving = Task.Run(async () =>
            {
                if (!_scenarioItem.IsReadOnly)
                {
                    await _service.ScenarioUpdate(this);
                    var roles = RolesModel.GetRoles();
                    foreach (var role in roles)
                    {
                        await _service.PlayerRoleUpdate(role);
                    }
                }
            });
#pragma warning restore S4206 // Task.Run() or Task.Factory.StartNew() should not return "null"
        }

        /// <summary>
        /// Asks the service to duplicate this scenario and wraps the returned record in a new view
        /// model with the same controller and service; the copy is not added to any list here.
        /// </summary>
        public async Task<ScenarioItemViewModel> CopyItem()
        {
            var newData = await _service.ScenarioCopy(this);
            var vm = new ScenarioItemViewModel(_navigationController, newData, _service);
            return vm;
        }

        /// <summary>
        /// Prefers the mapped parameter stored under the fixed key and falls back to the raw record
        /// parameter; either is cast to a byte-valued parameter and widened to int.
        /// </summary>
        private int GetTeamsCount()
        {
            if (_scenarioItem == null || !_scenarioItem.Parameters.Any(x => x.ParameterIdentification == ParameterIdentification.TeamsCount))
            {
                return 0;
            }
            return ((IParameterContract<byte>)(_parametersByIdentity.ContainsKey(2164260871u)
                ? _parametersByIdentity[2164260871u]
                : _scenarioItem.Parameters.First(x => x.ParameterIdentification == ParameterIdentification.TeamsCount))).Value;
        }

#pragma warning disable S3168 // "async" methods should not return "void"
        /// <summary>
        /// Shows a localized notice and stops when no role is selected. The copy gets the
        /// default-role handler and is added to both the flip model and _roles so the two stay in
        /// step.
        /// </summary>
        private async void CopyPlayerRole()
        {
            if (RolesModel.SelectedRole == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "PlayerRoleNotSelected");
                return;
            }
            var data = await _service.PlayerRoleCopy(RolesModel.SelectedRole);
            var vm = new PlayerRoleViewModel(data);
            vm.PropertyChanged += OnRolePropertyChanged;
            _rolesModel.AddRole(vm);
            _roles.Add(vm);
            OnPropertyChanged("Roles");
            OnPropertyChanged("RolesModel");
        }

        /// <summary>
        /// The selected role is captured first so a later selection change cannot alter which role
        /// is deleted. The role leaves both collections only after confirmation and an Ok result
        /// from the service.
        /// </summary>
        private async void DeletePlayerRole()
        {
            if (RolesModel.SelectedRole == null)
            {
                ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "PlayerRoleNotSelected");
                return;
            }
            var role = RolesModel.SelectedRole;
            await Task.Run(async () =>
            {
                if (ModalController.Instance.ShowLocalizedYesNoMessage("DeletePlayerRoleTitle", "DeletePlayerRoleConfirmation", role.DisplayName) != YesNoDialogResult.Yes)
                {
                    return;
                }
                var res = await _service.PlayerRoleDelete(role.Id);
                if (res.Ok)
                {
                    _rolesModel.DeleteRole(role);
                    _roles.Remove(role);
                    OnPropertyChanged("Roles");
                    OnPropertyChanged("RolesModel");
                }
            });
        }

        /// <summary>
        /// After confirmation the service returns a replacement record or null, and null changes
        /// nothing. On success the record, roles and flip model are rebuilt, but parameters are not
        /// regenerated, so FillDependencies reuses the existing dictionary and only picks the
        /// target role from the new roles.
        /// </summary>
        private async void ResetScenarioRoles()
        {
            await Task.Run(async () =>
            {
                if (ModalController.Instance.ShowLocalizedYesNoMessage("ConfirmationTitle", "ResetRolesConfirmation") != YesNoDialogResult.Yes)
                {
                    return;
                }
                var res = await _service.ResetScenarioRoles(this);
                if (res != null)
                {
                    _scenarioItem = res;
                    var rolesListVm = _scenarioItem.Roles.Select(x => new PlayerRoleViewModel(x)).ToList();
                    _roles = new WpfObservableRangeCollection<PlayerRoleViewModel>(rolesListVm, true);
                    foreach (var role in _roles)
                    {
                        role.PropertyChanged += OnRolePropertyChanged;
                    }
                    _rolesModel = new PlayerRolesFlipViewModel(rolesListVm);
                    FillDependencies();
                    OnPropertyChanged("Roles");
                    OnPropertyChanged("RolesModel");
                }
            });
        }

        /// <summary>
        /// Accepts JPEG files by extension and refuses any whose size in KB, using integer
        /// division, exceeds 150. A 154,623-byte file gives 150 and passes; a 154,624-byte file
        /// gives 151 and is refused.
        /// </summary>
        private void UploadImage()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "Images JPEG | *.jpg;*.jpeg";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    var file = new FileInfo(ofd.FileName);
                    if (file.Length / 1024L > 150)
                    {
                        ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "ErrorUploadImageSizeMessage", "150");
                        return;
                    }
                    // The returned name joins the shared image list so every scenario can choose
                    // it, and goes through the notifying ImagePath setter.
                    var imageName = ScenarioAvatarHelper.Instance.UploadImage(ofd.FileName);
                    ScenarioImages.Add(imageName);
                    ImagePath = imageName;
                }
            }
        }
#pragma warning restore S3168 // "async" methods should not return "void"

        /// <summary>
        /// After the base dispose, the flip model is disposed and the dictionary cleared, so
        /// Parameters is then empty and the indexer returns null.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RolesModel.Dispose();
            _parametersByIdentity.Clear();
        }

        /// <summary>
        /// Checks only scenarios whose finish condition includes CounterStrike: these need at most
        /// two teams and exactly one device of logical type NC_DirtyBomb. For example, two teams
        /// with two such devices returns false.
        /// </summary>
        public bool ValidateScenarioRequirements(StartGameParameters startParameters)
        {
            if (!_finishConditionParam.Value.HasFlag(GameFinishConditionType.CounterStrike))
            {
                return true;
            }

            if (startParameters.TeamStartParameters.Count() > 2)
            {
                return false;
            }

            if (startParameters.DeviceStartParameters.Count(x => x.DeviceType.IsOfLogicalType(DeviceType.NC_DirtyBomb)) != 1)
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods
    }
}
