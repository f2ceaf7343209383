/*
 * Loads the environment sound settings screen when it is navigated to and saves it when it is
 * left. LoadSettings reads the general settings and output devices through the service and
 * controller, builds one playback group for the chosen device, then wraps each scenario and each
 * scenario-less sound in child view models that all receive that same playback group.
 * NavigatedFrom stops playback and awaits SaveSettings, which writes the general settings, then
 * only the sound entries flagged HasChanges, then each scenario's shuffle flag. _playback stays
 * null until LoadSettings creates it, so SelectedScenarioSound and NavigatedFrom depend on loading
 * having run first.
 */
namespace ObreFen.WPF
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using ObreFen.Common;
	using ObreFen.Service;
	using ObreFen.WPF.Common;
	using Windows.Devices.Enumeration;

	/// <summary>
	/// Represent model of screen Environment Sound.
	/// </summary>
	internal class EnvironmentSoundsViewModel : NavigationViewModel
	{
		private readonly EnvironmentSoundController _controller;
		private readonly IObreFenService _service;

		/// <summary>
		/// Devices keyed by id, used to find the DeviceInformation for SelectedOutputDevice when
		/// the playback group is built.
		/// </summary>
		private Dictionary<string, DeviceInformation> _availableDevices;

		private IPlaybackGroup _playback;

		private string _selectedOutputdevice;

		private decimal _backgroundSoundLevel;

		private decimal _generalSoundLevel;

		private bool _isBackgroundSoundsOn;

		private bool _isEventsSoundsOn;

		private WpfObservableRangeCollection<IEnvironmentSoundEditViewModel> _generalSounds;

		private WpfObservableRangeCollection<ScenarioSoundSettingsViewModel> _scenarioSounds;

		private ScenarioSoundSettingsViewModel _selectedScenarioSound;
		/// <summary>
		/// Leaves _controller and _service unset, while loading and saving both call through them.
		/// </summary>
		public EnvironmentSoundsViewModel()
			: base(null)
		{
		}

		public EnvironmentSoundsViewModel(NavigationController navigationController, EnvironmentSoundController soundController, IObreFenService service) : base(navigationController)
		{
			this._controller = soundController;
			this._service = service;
		}

		/// <summary>
		/// Plain auto-property without change notification; LoadSettings raises OutputDevices
		/// itself after filling it.
		/// </summary>
		public Dictionary<string, string> OutputDevices { get; set; }

		public string SelectedOutputDevice
		{
			get { return this._selectedOutputdevice; }
			set { this.SetField(ref this._selectedOutputdevice, value, "SelectedOutputDevice"); }
		}

		public decimal BackgroundSoundLevel
		{
			get { return this._backgroundSoundLevel; }
			set { this.SetField(ref this._backgroundSoundLevel, value, "BackgroundSoundLevel", "BackgroundSoundLevelDisplay"); }
		}

		/// <summary>
		/// P0 multiplies by 100 with no decimals, so a level of 0.75 shows as 75 with the culture's
		/// percent symbol.
		/// </summary>
		public string BackgroundSoundLevelDisplay => this.BackgroundSoundLevel.ToString("P0");

		public decimal GeneralSoundLevel
		{
			get { return this._generalSoundLevel; }
			set { this.SetField(ref this._generalSoundLevel, value, "GeneralSoundLevel", "GeneralSoundLevelDisplay"); }
		}

		public string GeneralSoundLevelDisplay => this.GeneralSoundLevel.ToString("P0");

		public bool IsBackgroundSoundsOn
		{
			get { return this._isBackgroundSoundsOn; }
			set { this.SetField(ref this._isBackgroundSoundsOn, value, "IsBackgroundSoundsOn"); }
		}

		public bool IsEventsSoundsOn
		{
			get { return this._isEventsSoundsOn; }
			set { this.SetField(ref this._isEventsSoundsOn, value, "IsEventsSoundsOn"); }
		}

		public WpfObservableRangeCollection<IEnvironmentSoundEditViewModel> GeneralSounds
		{
			get { return this._generalSounds; }
			private set { this.SetField(ref this._generalSounds, value, "GeneralSounds"); }
		}

		public WpfObservableRangeCollection<ScenarioSoundSettingsViewModel> ScenarioSounds
		{
			get { return this._scenarioSounds; }
			private set { this.SetField(ref this._scenarioSounds, value, "ScenarioSounds"); }
		}

		public ScenarioSoundSettingsViewModel SelectedScenarioSound
		{
			get { return this._selectedScenarioSound; }
			set
			{
				this.SetField(ref this._selectedScenarioSound, value, "SelectedScenarioSound");
				// Each selection change stops current playback, including the selection made at
				// the end of scenario loading.
				_playback.Stop(false);
			}
		}

		/// <summary>
		/// As async void, this returns to the navigation code at the first await while loading
		/// continues afterwards.
		/// </summary>
		public override async void Navigated(INavigationArguments navigationArgs)
		{
			await LoadSettings();
		}

		public override async void NavigatedFrom()
		{
			// Playback is stopped before saving starts; the save finishes after this method has
			// already returned to its caller.
			this._playback.Stop(true);
			await this.SaveSettings();
		}

		private async Task LoadSettings()
		{
			// The finally block hides the indicator even when a service call throws.
			ModalController.Instance.ShowLoadingIndicator();

			try
			{
				var setting = await this._service.GetGeneralSoundSettings();
				this.BackgroundSoundLevel = setting.VolumeBackOnEvent;
				this.GeneralSoundLevel = setting.VolumeGeneral;
				this.IsBackgroundSoundsOn = setting.BackgroundSoundsOn;
				this.IsEventsSoundsOn = setting.EventSoudsOn;
				this.OutputDevices = await this._controller.GetDevicesForSelection();
				this._availableDevices = await this._controller.GetDevices();
				// A null device id becomes empty, which the check below treats as no selected
				// device.
				this.SelectedOutputDevice = setting.OutputDeviceId ?? string.Empty;

				this.OnPropertyChanged("OutputDevices");

				DeviceInformation device = null;
				if (!this.SelectedOutputDevice.Empty() && _availableDevices.ContainsKey(this.SelectedOutputDevice))
				{
					device = this._availableDevices[this.SelectedOutputDevice];
				}

				// One playback group is handed to every scenario and general sound view model
				// built below, so they all drive the same playback instance.
				this._playback = new PlaybackGroupSystem((float)this.GeneralSoundLevel, device, false);

				var custom = await this._service.GetCustomScenarios(LanguageManager.Instance.CurrentLanguage.Name);
				var scenarios = await this._service.GetSystemScenarios(LanguageManager.Instance.CurrentLanguage.Name);
				// System scenarios come first; Union drops any custom scenario equal to one
				// already listed.
				var allScenario = scenarios.Union(custom).ToList();
				var allSounds = await this._service.GetEnvironmentSoundsAll();

				var scenarioSounds = new List<ScenarioSoundSettingsViewModel>();
				foreach (var item in allScenario)
				{
					// Each scenario receives the sounds whose ScenarioId matches its Id; sounds
					// with a null ScenarioId go to the general list below.
					var scenarioSound = allSounds.Where(x => x.ScenarioId == item.Id).ToList();
					var vm = new ScenarioSoundSettingsViewModel(this._service, item, _playback, scenarioSound);
					scenarioSounds.Add(vm);
				}

				this.ScenarioSounds = new WpfObservableRangeCollection<ScenarioSoundSettingsViewModel>(scenarioSounds, true);
				this.SelectedScenarioSound = ScenarioSounds.FirstOrDefault();

				var generalEnv = allSounds.Where(x => x.ScenarioId == null).ToList();

				// Filled through the field rather than the property, so the binding is notified
				// once, after the loop.
				_generalSounds = new WpfObservableRangeCollection<IEnvironmentSoundEditViewModel>(true);
				foreach (var item in generalEnv)
				{
					IEnvironmentSoundEditViewModel soundVm;
					// A path holding the %team% placeholder becomes a group that expands into one
					// sound per team; any other path stays a single sound.
					if(item.FilePath.Contains("%team%"))
					{
						soundVm = new EnvironmentSoundGroupEditViewModel(item, _playback);
					}
					else
					{
						soundVm = new EnvironmentSoundEditViewModel(item, _playback);
					}

					_generalSounds.Add(soundVm);
				}

				this.OnPropertyChanged("GeneralSounds");
			}
			finally
			{
				ModalController.Instance.HideLoadingIndicator();
			}
		}

		private async Task SaveSettings()
		{
			await this._service.SaveGeneralSoundSettings(this.GeneralSoundLevel, this.BackgroundSoundLevel, true, this.IsEventsSoundsOn, this.IsBackgroundSoundsOn, this.SelectedOutputDevice);

			var scenariosBgSoundsToSave =
				this.ScenarioSounds.SelectMany(x => x.BackgroundSounds.Where(y => y.HasChanges));
			// Scenarios without a start sound drop out, because a null HasChanges does not equal
			// true.
			var scenarioStartSoundsToSave = this.ScenarioSounds.Where(x => x.StartSound?.HasChanges == true).Select(x => x.StartSound);
			var generalToSave = GeneralSounds.Where(x => x.HasChanges);

			// Union removes entries present in more than one source, so each changed sound is sent
			// once.
			var toSave = scenariosBgSoundsToSave.Union(scenarioStartSoundsToSave).Union(generalToSave).ToList();

			await this._service.SaveEnvironmentSoundSettings(toSave);

			// ToDictionary throws ArgumentException if two scenarios share the same Id.
			var scenarioShufflePairs = ScenarioSounds.ToDictionary(k => k.Scenario.Id, v => v.ShuffleSounds);
			await this._service.SaveScenarioShuffleSettings(scenarioShufflePairs);
		}
	}
}
