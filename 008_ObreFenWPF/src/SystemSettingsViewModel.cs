/*
 * Backs the system settings screen. It keeps a list of device view models built from
 * IObreFenService and lets the user pick a device and slot. Settings, firmware, sound, reboot,
 * statistics and serial-number operations then run either on the selected device alone or, in
 * batch mode, on matching slots of other devices through ObjectProcessingTaskList dialogs. Device
 * view models are held twice, in _deviceListById keyed by MAC address and in the bound DeviceList,
 * and both are edited under _listLock. Navigated subscribes to service events and loads a full
 * snapshot; NavigatedFrom unsubscribes and disposes everything. A five-second timer drops devices
 * that have stayed disconnected for more than ten seconds, unless they are selected.
 */
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ObreFen.WPF.Common;
using System.Net.Http.Headers;
using System.IO.Compression;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;
using SharpCompress.Archives;
using ObreFen.WPF.ViewModel;
using Windows.Foundation;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using LiveCharts;
using Newtonsoft.Json;
using Action = System.Action;
using System.Linq.Expressions;

namespace ObreFen.WPF
{
	public class SystemSettingsViewModel : NavigationViewModel
	{
		private const double DEVICELIST_UPDATE_INTERVAL_MS = 5000;
		/// <summary>
		/// A disconnected device must stay disconnected for longer than this, measured from its
		/// LastStateChangedTime, before the timer removes it; with a 5000 ms tick, removal happens
		/// between about 10 and 15 seconds after the state change.
		/// </summary>
		private const double DEVICELIST_REMOVE_INTERVAL_MS = 10000;
        /// <summary>
        /// Guards _deviceListById and the matching edits to DeviceList; it is taken by the refresh
        /// task, both service event handlers, the timer handler and CleanDevicesLists.
        /// </summary>
        private object _listLock = new object();

        private System.Timers.Timer _deviceListUpdateTimer;

		/// <summary>
		/// Keyed by DeviceUniqueId, which service events look up with device.MacAddress, so both
		/// must be the same physical address for a device; RefreshDeviceList replaces the whole
		/// dictionary.
		/// </summary>
		private Dictionary<PhysicalAddress, DeviceViewModel> _deviceListById = new Dictionary<PhysicalAddress, DeviceViewModel>();

		/// <summary>
		/// Bound list shown in the view; kept in step with the dictionary values, and after a full
		/// refresh it is replaced by a new instance rather than edited.
		/// </summary>
		private WpfObservableRangeCollection<DeviceViewModel> _deviceList = new WpfObservableRangeCollection<DeviceViewModel>(true);

		private DeviceViewModel _selectedDevice;

		private bool _useBatchProcessing;

		private bool _useBatchProcessingAdditional;

		private bool _applyWeaponTypeChanges = true;

		private bool _updatePlayerIds;

		private bool _rebootAfterUpdate = true;

		/// <summary>
		/// First id handed out when UpdatePlayerIds is on during a batch apply; later ids count up
		/// from here and wrap from 255 back to 1.
		/// </summary>
		private int _playerIdStartValue = 1;
		
		/// <summary>
		/// Makes the read, wrap check and increment in GetPlayerId one step, so two batch tasks
		/// can't be given the same id.
		/// </summary>
		private object _playerIdLock = new object();

		private SecureString _password;

		private string _passwordDecrypted;

		/// <summary>
		/// Supplies the device snapshot, registration and removal events, weapon preset data and
		/// device resets.
		/// </summary>
		private readonly IObreFenService _service;

		public RelayCommand<object> ApplySettings { get; set; }

		public RelayCommand<object> SetDefaultWifiSSIDAndPasswordCommand { get; set; }

        public RelayCommand SetDefaultParameters { get; set; }

		public RelayCommand SavePresetParameters { get; set; }

		public RelayCommand ChooseFirmwareFileCommand { get; set; }

		public RelayCommand UpdateFirmwareFileCommand { get; set; }

		public RelayCommand ExportSerialNumbersCommand { get; set; }

		public RelayCommand RebootDeviceCommand { get; set; }

		public RelayCommand ClearDeviceStatsCommand { get; set; }

		public RelayCommand DeviceListClickCommand { get; set; }

		public RelayCommand CheckUncheckAllDevicesCommand { get; set; }

		public RelayCommand RefreshDeviceListCommand { get; set; }

		public RelayCommand UploadWeaponSoundFilesCommand { get; set; }

		public WpfObservableRangeCollection<DeviceViewModel> DeviceList
		{
			get
			{
				return _deviceList;
			}
			set
			{
				SetField(ref _deviceList, value, "DeviceList");
			}
		}

		public DeviceViewModel SelectedDevice
		{
			get
			{
				return _selectedDevice;
			}
			set
			{
				// Keeps the slot number shown on the previous device so the same slot number is
				// selected on the new one; 0 when no device or slot was selected.
				var slotNumber = _selectedDevice?.SelectedSlot?.SlotNumber ?? 0;
				// Also raises change notification for SelectedDeviceVisibility, whose getter
				// depends on this value.
				SetField(ref _selectedDevice, value, "SelectedDevice", "SelectedDeviceVisibility");
				if (_selectedDevice != null)
				{
					// A Bluetooth device with no Wi-Fi SSID yet is initialised over BLE, using the
					// shared modal controller, before its slot is selected.
					if (_selectedDevice.IsBluetooth && string.IsNullOrEmpty(_selectedDevice.WifiSsid))
					{
						_selectedDevice.InitBleDevice(ModalController.Instance);
					}

					_selectedDevice.SelectSlotByNumber(slotNumber);
				}
			}
		}

		public Visibility SelectedDeviceVisibility
		{
			get
			{
				if (SelectedDevice != null)
				{
					return Visibility.Visible;
				}

				return Visibility.Hidden;
			}
		}

		public Visibility SlotParametersPanelVisibility
		{
			get
			{
				if (SelectedDevice?.SelectedSlot == null || !SelectedDevice.IsPlayableDevice)
				{
					return Visibility.Hidden;
				}

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// When true, applying settings and updating firmware build a batch dialog covering other
		/// devices instead of acting on SelectedDevice alone.
		/// </summary>
		public bool UseBatchProcessing
		{
			get
			{
				return _useBatchProcessing;
			}
			set
			{
				SetField(ref _useBatchProcessing, value, "UseBatchProcessing");
			}
		}

		/// <summary>
		/// Separate batch switch used only by reboot and statistics clearing.
		/// </summary>
		public bool UseBatchProcessingAdditional
		{
			get
			{
				return _useBatchProcessingAdditional;
			}
			set
			{
				SetField(ref _useBatchProcessingAdditional, value, "UseBatchProcessingAdditional");
			}
		}

		/// <summary>
		/// In batch apply, false keeps each target's DeviceID and WeaponType parameters from being
		/// overwritten; the field is also passed to WriteParametersValuesAsync and chooses whether
		/// the batch checkbox shows a warning.
		/// </summary>
		public bool ApplyWeaponTypeChanges
		{
			get
			{
				return _applyWeaponTypeChanges;
			}
			set
			{
				SetField(ref _applyWeaponTypeChanges, value, "ApplyWeaponTypeChanges");
			}
		}

		/// <summary>
		/// Resets the device slot after a successful firmware update or sound upload.
		/// </summary>
		public bool RebootAfterUpdate
		{
			get
			{
				return _rebootAfterUpdate;
			}
			set
			{
                SetField(ref _rebootAfterUpdate, value, "RebootAfterUpdate");
			}
		}

		/// <summary>
		/// The batch apply completion callback sets this back to false, so ids are reassigned only
		/// for one batch run.
		/// </summary>
		public bool UpdatePlayerIds
		{
			get
			{
				return _updatePlayerIds;
			}
			set
			{
				SetField(ref _updatePlayerIds, value, "UpdatePlayerIds");
			}
		}

		public int PlayerIdStartValue
		{
			get
			{
				return _playerIdStartValue;
			}
			set
			{
				SetField(ref _playerIdStartValue, value, "PlayerIdStartValue");
			}
		}

		public SecureString Password
		{
			get
			{
				return _password;
			}
			set
			{
				SetField(ref _password, value, "Password");
			}
		}

		public string PasswordDecrypted
		{
			get
			{
				return _passwordDecrypted;
			}
			set
			{
				SetField(ref _passwordDecrypted, value, "PasswordDecrypted");
			}
		}

		/// <summary>
		/// Leaves _service and all commands unset and starts no timer; only the other constructor
		/// gives a working instance.
		/// </summary>
		public SystemSettingsViewModel()
			: base(null)
		{
		}

		public SystemSettingsViewModel(NavigationController navigationController, IObreFenService server)
			: base(navigationController)
		{
			_service = server;
			// Can-execute predicates gate each command on the current selection; these two need
			// only a selected device.
			ApplySettings = new RelayCommand<object>(ApplyDeviceSettings, (object x) => SelectedDevice != null);
			SetDefaultWifiSSIDAndPasswordCommand = new RelayCommand<object>(SetDefaultWifiSSIDAndPassword, (object x) => SelectedDevice != null);
			// The preset commands need the selected slot to be a weapon slot.
			SetDefaultParameters = new RelayCommand(delegate
			{
				SetDefaultSettings();
			}, (object x) => SelectedDevice != null && SelectedDevice.SelectedSlot?.SlotType == LogicalSlotType.Weapon);
			SavePresetParameters = new RelayCommand(delegate
			{
				SavePresetSettings();
			}, (object x) => SelectedDevice != null && SelectedDevice.SelectedSlot?.SlotType == LogicalSlotType.Weapon);
			// Firmware commands are disabled for Bluetooth connections and need a selected slot;
			// the update command also needs a non-empty firmware path on that slot.
			ChooseFirmwareFileCommand = new RelayCommand(delegate
			{
                ChooseFirmwareFile();
			}, x => SelectedDevice?.ConnectionType != DeviceConnectionType.Bluetooth && SelectedDevice?.SelectedSlot != null);
			UpdateFirmwareFileCommand = new RelayCommand(delegate
			{
				UpdateFirmware();
			}, x => SelectedDevice?.ConnectionType != DeviceConnectionType.Bluetooth && SelectedDevice?.SelectedSlot != null && !SelectedDevice.SelectedSlot.FirmwareFilePath.Empty());
			// Enabled only for a non-Bluetooth device whose selected slot is a weapon slot with at
			// least one sound file selected.
			UploadWeaponSoundFilesCommand = new RelayCommand((x) => UploadDeviceWeaponSoundFiles(), (c) => 
			{
				if (SelectedDevice != null && SelectedDevice.ConnectionType != DeviceConnectionType.Bluetooth 
					&& SelectedDevice.SelectedSlot is WeaponSlotViewModel weaponSlotViewModel)
				{
					return weaponSlotViewModel.SoundsModel.SoundsFileList.Any(x => x.IsSelected);
				}

				return false;
			});
			ExportSerialNumbersCommand = new RelayCommand(delegate
			{
				ExportSerialNumbers();
			});
			RefreshDeviceListCommand = new RelayCommand(delegate
			{
				// The manual refresh disposes and clears the current lists before loading a new
				// snapshot.
				RefreshDeviceList(reset: true);
			});
			RebootDeviceCommand = new RelayCommand(delegate
			{
				RebootDevice();
			});
			ClearDeviceStatsCommand = new RelayCommand(delegate
			{
				ClearDeviceStats();
			});
			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
			// takes _listLock and hands collection edits to the UI thread.
			_deviceListUpdateTimer = new System.Timers.Timer(5000.0);
			_deviceListUpdateTimer.Elapsed += OnDeviceListUpdateTimerElapsed;
			_deviceListUpdateTimer.Start();
		}

		public override void Navigated(INavigationArguments navigationArguments)
		{
			// Events are subscribed first, then a full snapshot is loaded in the background.
			_service.DeviceRegistered += OnServerDeviceRegistered;
			_service.DeviceRemoved += OnServerDeviceRemoved;
			RefreshDeviceList();
		}

		private void RefreshDeviceList(bool reset = false)
		{
			// Runs on a background task because GetDeviceList blocks until the service call
			// finishes.
			Task.Run(delegate
			{
                // View models are built outside the lock; only the dispose and the dictionary swap
                // happen under it.
                var devices = GetDeviceList().Select(x => new DeviceViewModel(x, ParametersSourceType.Local, _service, _navigationController)).ToList();
				lock (_listLock)
				{
					if (reset)
					{
						// With reset, both collections are disposed and emptied first, so the loop
						// below finds nothing left to dispose.
						CleanDevicesLists();
					}

					foreach (DeviceViewModel oldDevice in _deviceListById.Values)
					{
						oldDevice.Dispose();
					}

					// ToDictionary throws if two devices in the snapshot share a DeviceUniqueId.
					_deviceListById = devices.ToDictionary((DeviceViewModel k) => k.DeviceUniqueId, (DeviceViewModel v) => v);
				}

				SyncNotifyExtension.InvokeInUIThread(delegate
				{
					// The bound collection is replaced rather than edited, so SetField raises a
					// DeviceList change for the view.
					DeviceList = new WpfObservableRangeCollection<DeviceViewModel>(devices, true);
				});
			});
		}

		private void RestartService()
		{
			// Both lists are emptied before the main view model restarts the service.
			CleanDevicesLists();
			_navigationController.MainViewModel.RestartService();
		}

		private IDeviceContract[] GetDeviceList()
		{
			// The async call runs on the thread pool and Result blocks the caller until it
			// finishes; a service failure surfaces wrapped in an AggregateException.
			Task<IDeviceContract[]> task = Task.Run(async () => await _service.GetConnectedDevices());
			return task.Result;
		}

		public override void NavigatedFrom()
		{
			_service.DeviceRegistered -= OnServerDeviceRegistered;
			_service.DeviceRemoved -= OnServerDeviceRemoved;
			CleanDevicesLists();
		}

		/// <summary>
		/// Same MAC and same connection type only refreshes the existing view model's slot values;
		/// same MAC with a different connection type removes the old entry and adds a new one.
		/// </summary>
		private void OnServerDeviceRegistered(IDeviceContract device)
		{
            lock (_listLock)
			{
				if (_deviceListById.ContainsKey(device.MacAddress))
				{
					DeviceViewModel existingDevice = _deviceListById[device.MacAddress];
					if (device.ConnectionType == existingDevice.ConnectionType)
					{
						_deviceListById[device.MacAddress].RefreshSlotValues();
						return;
					}

					// RemoveDeviceFromLists takes _listLock again, which works because Monitor
					// locks are reentrant on the same thread.
					RemoveDeviceFromLists(existingDevice.Version, existingDevice.ConnectionType, existingDevice.DeviceUniqueId);
				}

				DeviceViewModel model = new DeviceViewModel(device, ParametersSourceType.Local, _service, _navigationController);
				_deviceListById.Add(device.MacAddress, model);

				SyncNotifyExtension.InvokeInUIThread(delegate
				{
					DeviceList.Add(model);
				});
			}
		}

		private void OnServerDeviceRemoved(IDeviceContract device)
		{
			RemoveDeviceFromLists(device.Version, device.ConnectionType, device.MacAddress);
		}

		private void RemoveDeviceFromLists(ProtocolVersion version, DeviceConnectionType connectionType, PhysicalAddress deviceId)
		{
			lock (_listLock)
			{
				// Version, connection type and id must all match, so a removal event for a
				// different connection type of the same MAC leaves the entry in place.
				DeviceViewModel device = _deviceListById.Values.FirstOrDefault((DeviceViewModel x) => x.Version == version && x.ConnectionType == connectionType && x.DeviceUniqueId.Equals(deviceId));
				if (device == null)
				{
					return;
				}

				_deviceListById.Remove(device.DeviceUniqueId);
				SyncNotifyExtension.InvokeInUIThread(delegate
				{
					DeviceList.Remove(device);
				});
				device.Dispose();
			}
		}

		private void CleanDevicesLists()
		{
            lock (_listLock)
			{
				// The values are copied with ToList before disposing.
				foreach (DeviceViewModel device in _deviceListById.Values.ToList())
				{
					device.Dispose();
				}

				DeviceList.Clear();
				_deviceListById.Clear();
			}
		}

		private async void ApplyDeviceSettings(object param)
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			IResult result = null;
			if (SelectedDevice.IsBluetooth)
			{
				// The password is read from the PasswordBox passed as the command parameter; any
				// other parameter ends the method without a message.
				PasswordBox txtPassword = param as PasswordBox;
				if (txtPassword == null)
				{
					return;
				}

				var ssid = SelectedDevice.WifiSsid;
				var password = txtPassword.Password;
                if (UseBatchProcessing)
				{
                    // One task per Bluetooth device, all using the selected device's SSID and the
                    // typed password; the second argument tells whether each device is the
                    // selected one.
                    var batch = new ObjectProcessingTaskList(_deviceListById.Values.Where(d => d.IsBluetooth).Select(d => new ObjectProcessingTask(d, d.Equals(SelectedDevice), async p => await d.ApplyDeviceNetworkSettings(ssid, password, p), 1, d.DeviceLog)).ToList(), true);
                    ModalController.Instance.ShowBatchProcessingDialog(batch);
				}
				else
				{
					result = await SelectedDevice.ApplyDeviceNetworkSettings(password, ModalController.Instance);
				}
			}

			// This check is independent of the Bluetooth one, so a device that is both Bluetooth
			// and alpha runs both sections.
			if (SelectedDevice.IsAlpha)
			{
				if (UseBatchProcessing)
				{
					// Captured by GetPlayerId, so ids keep increasing across every task in this
					// batch rather than per device.
					var currentPlayerId = PlayerIdStartValue;
					List<ObjectProcessingTask> taskList = new List<ObjectProcessingTask>();
					PhysicalSlotViewModel selectedSlot = SelectedDevice?.SelectedSlot;
					DeviceViewModel selectedDevice = SelectedDevice;
					// Nothing is built or shown when no slot is selected or its type isn't in
					// AllowedSlotTypeList.
					if (selectedSlot != null && AllowedSlotTypeList.Contains(selectedSlot.SlotType))
					{
						foreach (var device in _deviceListById.Values.Where(d => d.IsAlpha))
						{
							// Only connected slots are considered, and each must also pass
							// IsCompatibleForOperation against the selected slot.
							var slots = device?.Slots.Where(s => s != null && s.SlotState != SlotState.Disconnected).ToList();
							if (slots == null || slots.Count == 0)
							{
								continue;
							}

							var player = device.Player;
							foreach (var slot in slots)
							{
								if (!selectedSlot.IsCompatibleForOperation(SlotActionType.General, slot))
								{
									continue;
								}

								byte GetPlayerId()
								{
									lock (_playerIdLock)
									{
										// Wraps the id into 1..255: starting at 254, calls return
										// 254, 255, then the counter is 256, is reset, and the
										// calls return 1 and 2.
										if (currentPlayerId > 255)
										{
											currentPlayerId = 1;
										}
										return (byte)currentPlayerId++;
									}
								}
							
								// Slot number of the device's player slot, or 0 when it has none;
								// used to find the PlayerId parameter index to exclude.
								var playerId = device.Player?.SlotNumber ?? 0;
								// DeviceName and PlayerId are never copied from the selected slot,
								// so each target keeps its own name and player id.
								List<byte> excludedParams = new List<byte>()
								{
									selectedDevice.IndexOfParam(ParameterIdentification.DeviceName, slot.SlotNumber, selectedDevice.DeviceType),
									selectedDevice.IndexOfParam(ParameterIdentification.PlayerId, playerId, selectedDevice.DeviceType)
								};
								
							
								// DeviceID and WeaponType are also excluded when weapon type
								// changes are off or the selected hardware type isn't an ordinary
								// weapon type.
								if (!ApplyWeaponTypeChanges || !((WeaponHardwareType)selectedSlot.HardwareType).IsOrdinaryWeaponHardwareType())
								{
									excludedParams.Add(selectedDevice.IndexOfParam(ParameterIdentification.DeviceID, slot.SlotNumber));
									excludedParams.Add(selectedDevice.IndexOfParam(ParameterIdentification.WeaponType, slot.SlotNumber));
								}
							
								byte[] excludedParamsArr = excludedParams.ToArray();
								// Runs when the batch dialog executes the task, using the device,
								// slot and exclusion list captured in this iteration.
								async Task<IResult> ApplyParameters(IProgressNotifyModel p)
								{
									// A target slot whose display parameters aren't filled yet is
									// loaded first so the copy works on a full set; on protocols
									// before V11_15 a master slot also loads the player slot.
									if (slot != selectedSlot && !slot.DisplayParametersFilled)
									{
										var slotParameters = slot.GetParametersDisplay();
										slot.FillParameters(slotParameters);
										if (slot.Version < ProtocolVersion.V11_15 && slot.SlotType == LogicalSlotType.Master && device.Player != null)
										{
											slotParameters = device.Player.GetParametersDisplay();
											device.Player.FillParameters(slotParameters);
										}
									}

									if (UpdatePlayerIds)
									{
										bool result;
										// From V11_15 the id is written as a byte; older versions
										// write the same value as a ushort.
										if (device.Version >= ProtocolVersion.V11_15)
										{
											result = device.Master.SetParameterValue(
												selectedDevice.IndexOfParam(ParameterIdentification.PlayerId, 0, slot.DeviceType),
												GetPlayerId());
										}
										else
										{
											result = device.Master.SetParameterValue<ushort>(
												selectedDevice.IndexOfParam(ParameterIdentification.PlayerId, 0, slot.DeviceType),
												GetPlayerId());
										}

										if (!result)
										{
											Debugger.Break();
										}
									}

									// The selected slot is not copied onto itself; other slots
									// take every parameter except the excluded indices.
									var copyResult = slot == selectedSlot || slot.CopyParametersFromSlot(selectedSlot, excludedParamsArr);
									// Master-to-master copies also carry the selected device's
									// player slot parameters across, with the same exclusions.
									if (selectedSlot.SlotType == LogicalSlotType.Master && slot.SlotType == LogicalSlotType.Master && device.Player != null)
									{
										device.Player.CopyParametersFromSlot(selectedDevice.Player, excludedParamsArr);
									}
								
									if (!copyResult)
									{
										return Result.GenerateFail("Cannot copy parameters");
									}

									// Reads _applyWeaponTypeChanges when the task runs, not when
									// it was built.
									return await device.WriteParametersValuesAsync(_applyWeaponTypeChanges, p);
								}

								taskList.Add(new ObjectProcessingTask(slot, device.Equals(selectedDevice), ApplyParameters, 1, device.DeviceLog));
							}
						}

						var taskListSorted = taskList.OrderBy(t => t.Item.Name).ToList();
						var actionOnBatchCompleted = new Action<List<object>>(
							(List<object> r) => { UpdatePlayerIds = false; });
						var processType = ApplyWeaponTypeChanges ? ObjectProcessCheckboxType.CheckboxForAllWithWarning : ObjectProcessCheckboxType.CheckboxForAllWithoutWarning;
						var batch = new ObjectProcessingTaskList(taskListSorted, true, (int)processType, actionOnBatchCompleted);
						ModalController.Instance.ShowBatchProcessingDialog(batch);
					}
				}
				else
				{
					// The single-device alpha write always passes true for the weapon-type flag,
					// whatever ApplyWeaponTypeChanges holds.
					result = await SelectedDevice.WriteParametersValuesAsync(true, ModalController.Instance);
				}
			}

			if (!UseBatchProcessing)
			{
				// Success or the localized error with the result message is shown on the device
				// panel rather than in a dialog.
				var message = result.Ok ? LocalizationHelper.GetMessageByKey("ChangesSuccessfullyApplied") : string.Format(LocalizationHelper.GetMessageByKey("ErrChangesApplied"), result.Message);
				SelectedDevice.AppliedChangesMessage = message;
			}
		}

		private void SetDefaultWifiSSIDAndPassword(object param)
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			if (SelectedDevice.IsBluetooth)
			{
				PasswordBox txtPassword = param as PasswordBox;
				if (txtPassword == null)
				{
					return;
				}

				// Only fills the SSID and the PasswordBox with the stored defaults; nothing is
				// sent to the device until settings are applied.
				SelectedDevice.WifiSsid = SettingsModel.Instance.WifiSSID;
				txtPassword.Password = SettingsModel.Instance.WifiPassword;
			}

			return;
		}

		private async void SetDefaultSettings()
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			PhysicalSlotViewModel selectedSlot = SelectedDevice.SelectedSlot;
			if (selectedSlot == null || selectedSlot.SlotType != LogicalSlotType.Weapon)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			// A missing weapon type becomes the enum default, and values of 20 or more are looked
			// up as Unknown.
			WeaponType weaponType = (SelectedDevice.SelectedSlot as WeaponSlotViewModel).WeaponType.GetValueOrDefault();
			if ((int)weaponType >= 20)
			{
				weaponType = WeaponType.Unknown;
			}

			IWeaponDataContract dataContract = await _service.GetSystemWeaponDataByType(weaponType);
			IResult result = SelectedDevice.SetWeaponDefaultParameters(dataContract);

			// The custom preset for this weapon type is reset after the defaults are set, whether
			// or not setting them succeeded.
			await _service.ResetCustomWeaponDataByType(weaponType);
			var message = result.Ok ? LocalizationHelper.GetMessageByKey("ChangesSuccessfullyApplied") : string.Format(LocalizationHelper.GetMessageByKey("ErrChangesApplied"), result.Message);
			SelectedDevice.AppliedChangesMessage = message;
		}

		private async void SavePresetSettings()
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			if (SelectedDevice.SelectedSlot == null || SelectedDevice.SelectedSlot.SlotType != LogicalSlotType.Weapon)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			var weaponSlot = SelectedDevice.SelectedSlot as WeaponSlotViewModel;
			var weaponType = weaponSlot.WeaponType.GetValueOrDefault();
			if ((int)weaponType >= 20)
			{
				weaponType = WeaponType.Unknown;
			}

			var customWeapon = await _service.GetCustomWeaponDataByType(weaponType);
			Dictionary<uint, byte[]> collection = new Dictionary<uint, byte[]>();
			// Maps each preset parameter identification to the current bytes of the matching slot
			// parameter; parameters without a view model on this slot are skipped, and a repeated
			// identification would make Add throw.
			foreach (IParameterContractBase parameter in customWeapon.Parameters)
			{
				var paramIndex = SelectedDevice.IndexOfParam(parameter.ParameterIdentification, weaponSlot.SlotNumber, SelectedDevice.DeviceType);
				IParameterViewModelBase paramContract = weaponSlot.GetParameterViewModel(paramIndex);
				if (paramContract != null)
				{
					collection.Add((uint)parameter.ParameterIdentification, paramContract.ToBytes());
				}
			}

			var result = await _service.SaveCustomWeaponDataByType(weaponType, collection);
			// The success message is shown only for a non-null result; nothing is shown otherwise.
			if (result != null)
			{
				SelectedDevice.AppliedChangesMessage = LocalizationHelper.GetMessageByKey("ChangesSuccessfullyApplied");
			}
		}

		public async Task ChooseFirmwareFile()
		{
			PhysicalSlotViewModel physicalSlot = SelectedDevice.SelectedSlot;
			// Cancelling the dialog gives an empty path, which still goes to the compatibility
			// check.
			physicalSlot.FirmwareFilePath = ChooseDirectory();
			IResult result = await SelectedDevice.CheckFirmwareCompatibility(physicalSlot.SlotNumber, physicalSlot.FirmwareFilePath);
			if (result.Ok == false)
			{
				// An incompatible file is cleared, which keeps UpdateFirmwareFileCommand disabled.
				physicalSlot.FirmwareFilePath = "";
				ModalController.Instance.ShowOkMessage(LocalizationHelper.NotificationTitle, result.Message);
			}

		}

		private string ChooseDirectory()
		{
			// Returns the full path of the picked file, or an empty string when the dialog is
			// cancelled.
			using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
			{
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					return dlg.FileName;
				}

				return "";
			}
		}
		
		private void ExportSerialNumbers()
		{ 
			List<ObjectProcessingTask> taskList = new List<ObjectProcessingTask>();
			var selectedSlotType = SelectedDevice.SelectedSlot.SlotType;

			foreach (var device in _deviceListById.Values.Where(d => d.IsAlpha)) 
			{
				var slots = device?.Slots.OfType<PhysicalSlotViewModel>().Where(s => s != null && s.SlotState != SlotState.Disconnected).ToList();
				if (slots == null || slots.Count == 0)
				{
					continue;
				}

				foreach (var slot in slots)
				{
					// Each task waits 100 ms on the thread pool, then returns the slot's serial
					// number as its result.
					async Task<IResult> GetSerialNumber(IProgressNotifyModel p) => await Task.Run(() =>
					{
						Thread.Sleep(100);
						return ObjectResult.GenerateSuccess(slot?.SerialNumber);
					});

					taskList.Add(new ObjectProcessingTask(slot, false, GetSerialNumber, 1, device.DeviceLog));
				}
			}

			var taskListSorted = taskList.OrderBy(t => t.Item.Name).ToList();
			// The completion callback hides the batch view and shows every task result joined by
			// line breaks in one message.
			Action<List<object>> actionOnBatchCompleted = (List<object> r) =>
					{
						ModalController.Instance.HideBatchView();
						var title = LocalizationHelper.GetTitleByKey("SerialNumbers");
						ModalController.Instance.ShowOkMessage(title, string.Join(Environment.NewLine, r), true);
					};
			var batch = new ObjectProcessingTaskList(taskListSorted, true, 0, actionOnBatchCompleted);
			ModalController.Instance.ShowBatchProcessingDialog(batch);
		}

		private void RebootDevice()
		{
			// Without the additional batch switch only the selected slot restarts; with it, every
			// connected slot of the selected slot type on alpha devices restarts.
			if (!UseBatchProcessingAdditional)
			{
				SelectedDevice.RestartDeviceSlot(SelectedDevice.SelectedSlot.SlotNumber);
				return;
			}

			var taskList = new List<ObjectProcessingTask>();
			var selectedSlotType = SelectedDevice.SelectedSlot.SlotType;
			foreach (var device in _deviceListById.Values.Where(d => d.IsAlpha))
			{
				var slots = device?.Slots.OfType<PhysicalSlotViewModel>().Where(s => s != null && s.SlotState != SlotState.Disconnected && s.SlotType == selectedSlotType).ToList();
				if (slots == null || slots.Count == 0)
				{
					continue;
				}

				foreach (var slot in slots)
				{
					async Task<IResult> RestartSlot(IProgressNotifyModel p) => await Task.Run(() =>
					{
						device.RestartDeviceSlot(slot.SlotNumber);
						return Result.GenerateSuccess();
					});

					taskList.Add(new ObjectProcessingTask(slot, false, RestartSlot, 1, device.DeviceLog));
				}
			}

			var taskListSorted = taskList.OrderBy(t => t.Item.Name).ToList();
			var batch = new ObjectProcessingTaskList(taskListSorted, false);
			ModalController.Instance.ShowBatchProcessingDialog(batch);

		}

		private async Task ClearDeviceStats()
		{
			if (!UseBatchProcessingAdditional)
			{
				// Only success is reported; a failed clear shows nothing.
				var result = await SelectedDevice.ClearStatistic();
				if (result.Ok)
				{
					ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceStatsCleaned");
				}

				return;
			}

			List<ObjectProcessingTask> taskList = new List<ObjectProcessingTask>();
			var selectedSlotType = SelectedDevice.SelectedSlot.SlotType;
			// Batch clearing builds one task per alpha device, not per slot.
			foreach (var device in _deviceListById.Values.Where(d => d.IsAlpha))
			{
				taskList.Add(new ObjectProcessingTask(device, false, async p => await Task.Run(async () => await device.ClearStatistic()), 1, device.DeviceLog));
			}

			var taskListSorted = taskList.OrderBy(t => t.Item.Name).ToList();
			var batch = new ObjectProcessingTaskList(taskListSorted, false, (int)ObjectProcessCheckboxType.NoCheckbox);
			ModalController.Instance.ShowBatchProcessingDialog(batch);
		}

		private async void UpdateFirmware()
		{
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			IResult result = null;
			if (!UseBatchProcessing)
			{
                // A null result ends the method with no message; a failed one shows its message
                // and skips the reset.
                result = await SelectedDevice.UpdateFirmware(ModalController.Instance);
                if (result != null) 
				{
                    if (!result.Ok)
                    {
                        ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, result.Message);
                        return;
                    }

                    if (RebootAfterUpdate)
                    {
                        // Resets the selected slot after a successful update when
                        // RebootAfterUpdate is set, before showing the result message.
                        await _service.DeviceReset(SelectedDevice.DeviceUniqueId, SelectedDevice.SelectedSlot.SlotNumber);
                    }
                    SelectedDevice.AppliedChangesMessage = result.Message;
                }
                return;
            }

			List<ObjectProcessingTask> taskList = new List<ObjectProcessingTask>();
			PhysicalSlotViewModel physicalSlot = SelectedDevice?.SelectedSlot;
			var firmwareFilePath = physicalSlot?.FirmwareFilePath;
			// Batch update needs a firmware file on the selected slot and checks its compatibility
			// again before building any tasks.
			if (firmwareFilePath.Empty())
			{
				return;
			}

			var checkResult = await SelectedDevice.CheckFirmwareCompatibility(physicalSlot.SlotNumber, firmwareFilePath);
			if (checkResult.Ok == false)
			{
				physicalSlot.FirmwareFilePath = "";
				ModalController.Instance.ShowOkMessage(LocalizationHelper.NotificationTitle, checkResult.Message);
				return;
			}

			if (AllowedSlotTypeList.Contains(SelectedDevice.SelectedSlot.SlotType))
			{
				foreach (var device in _deviceListById.Values.Where(d => d.IsAlpha))
				{
					var slots = device?.Slots.Where(s => s != null && s.SlotState != SlotState.Disconnected).ToList();
					if (slots == null || slots.Count == 0)
					{
						continue;
					}

					foreach (var slot in slots)
					{
						// Slots that aren't compatible with the selected slot for a firmware
						// update are skipped.
						if (!SelectedDevice.SelectedSlot.IsCompatibleForOperation(SlotActionType.FirmwareUpdate, slot))
						{
							continue;
						}
						
						var physSlot = slot as PhysicalSlotViewModel;
						// Each slot is reset only if its own update succeeded and
						// RebootAfterUpdate was set at run time.
						async Task<IResult> UpdateFirmwareFromQueue(IProgressNotifyModel p)
						{
							var updateResult = await device.UpdateFirmware(p, physSlot, firmwareFilePath);
							if (updateResult.Ok && RebootAfterUpdate)
							{
								await _service.DeviceReset(device.DeviceUniqueId, physSlot.SlotNumber);
							}

							return updateResult;
						}

						taskList.Add(new ObjectProcessingTask(physSlot, device.Equals(SelectedDevice), UpdateFirmwareFromQueue, (int)ObjectProcessCheckboxType.NoCheckbox, device.DeviceLog));
					}
				}

				var taskListSorted = taskList.OrderBy(t => t.Item.Name).ToList();
				var batch = new ObjectProcessingTaskList(taskListSorted, false, (int)ObjectProcessCheckboxType.CheckboxForAllWithoutWarning);
				ModalController.Instance.ShowBatchProcessingDialog(batch);
            }
        }

		private void CheckWeaponFirmware(SlotViewModel slotView)
		{
		}

		/// <summary>
		/// Copies the values under the lock so the filtering below runs without holding it.
		/// </summary>
		private void OnDeviceListUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			List<DeviceViewModel> devices;
			lock (_listLock)
			{
				devices = _deviceListById.Values.ToList();
			}
			if (!devices.Any())
			{
				return;
			}

			// Picks devices that are disconnected and whose last state change is more than
			// DEVICELIST_REMOVE_INTERVAL_MS old.
			var disconnectedDevices = devices.Where(x => x.DeviceState == DeviceStateEnum.Disconnected && (DateTime.Now - x.LastStateChangedTime).TotalMilliseconds > DEVICELIST_REMOVE_INTERVAL_MS).ToList();
			if (!disconnectedDevices.Any())
			{
				return;
			}

			SyncNotifyExtension.InvokeInUIThread(delegate
			{
				foreach (var disconnected in disconnectedDevices)
				{
					// The selected device is never removed here, so it stays in both collections
					// even while disconnected.
					if (!disconnected.DeviceUniqueId.Equals(SelectedDevice?.DeviceUniqueId))
					{
						lock (_listLock)
						{
							_deviceListById.Remove(disconnected.DeviceUniqueId);
							DeviceList.Remove(disconnected);
							disconnected.Dispose();
						}
					}
				}
			});
		}
		
		/// <summary>
		/// Uploads the selected sound files of the selected device, then resets the selected slot
		/// when RebootAfterUpdate is set; a failed upload shows its message and skips the reset.
		/// </summary>
		public async void UploadDeviceWeaponSoundFiles()
        {
			if (SelectedDevice == null)
			{
				ModalController.Instance.ShowLocalizedOkMessage("NotificationTitle", "DeviceNotSelected");
				return;
			}

			var result = await SelectedDevice.UploadWeaponSoundFiles();
			if (!result.Ok)
			{
				ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, (string)result.Message);
				return;
			}
			
			if (RebootAfterUpdate)
			{
				await _service.DeviceReset(SelectedDevice.DeviceUniqueId, SelectedDevice.SelectedSlot.SlotNumber);
			}
		}
	}
}
