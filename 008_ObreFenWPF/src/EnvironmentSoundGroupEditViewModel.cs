namespace ObreFen.WPF
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using ObreFen.Common;
	using ObreFen.WPF.Common;
	using System.IO;

	/// <summary>
	/// Represent model of environment sound.
	/// </summary>
	internal class EnvironmentSoundGroupEditViewModel : BaseViewModel, IEnvironmentSoundEditViewModel
	{
		private readonly IPlaybackGroup _playback;

		private string _filePath;

		private string _fileName;

		private bool _isOn;

		private TimeSpan _duration;

		private int _order;

		private bool _isBackSound;

		private string _details;

		private int _conditionTimeValueSeconds;

		private ObservableCollection<EnvironmentSoundEditViewModel> _sounds;

		/// <summary>
		/// Initializes a new instance of the <see cref="EnvironmentSoundGroupEditViewModel"/> class.
		/// </summary>
		/// <param name="source">Data contract.</param>
		public EnvironmentSoundGroupEditViewModel(ISoundsEnvironmentDataContract source, IPlaybackGroup playback)
		{
			this.Id = source.Id;
			this.ScenarioId = source.ScenarioId;
			this.FilePath = source.FilePath;
			this.FileName = Path.GetFileName(this.FilePath);
			this.IsOn = source.IsOn;
			this.Order = source.PlayOrder;
			this.Condition = source.Condition;
			this.IsBackSound = source.ScenarioId != null && source.SoundType != EnvironmentSoundType.Event;
			var description = string.Empty;
			if (!source.DescriptionKey.Empty())
			{
				description = LocalizationHelper.GetByKey(string.Concat("Title.", source.DescriptionKey));
			}

			this.Details = description ?? string.Empty;
			this._playback = playback;
			this.FillSounds();
			this.Duration = this.Sounds.FirstOrDefault()?.Duration ?? TimeSpan.Zero;

			this.HasChanges = false;
		}

		/// <summary>
		/// Environment sound identificator.
		/// </summary>
		public int? Id { get; }

		/// <summary>
		/// Gets scenario identificator.
		/// </summary>
		public int? ScenarioId { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has changes.
		/// </summary>
		public bool HasChanges { get; private set; }

		/// <summary>
		/// Gets sound play condition.
		/// </summary>
		public IEnvironmentSoundCondition Condition { get; private set; }

		/// <summary>
		/// Gets or sets sound file full path.
		/// </summary>
		public string FilePath
		{
			get { return this._filePath; }
			set { this.SetField(ref this._filePath, value, "FilePath"); }
		}

		/// <summary>
		/// Gets or sets sound file name.
		/// </summary>
		public string FileName
		{
			get { return this._fileName; }
			private set { this.SetField(ref this._fileName, value, "FileName"); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether sound is switched on.
		/// </summary>
		public bool IsOn
		{
			get { return this._isOn; }
			set
			{
				this.SetField(ref this._isOn, value, "IsOn");
				this.HasChanges = true;
			}
		}

		/// <summary>
		/// Gets first variant of sound file length.
		/// </summary>
		public TimeSpan Duration
		{
			get { return this._duration; }
			set { this.SetField(ref this._duration, value, "Duration", "DurationDisplay"); }
		}

		/// <summary>
		/// Gets first variant of sound file length formatted as string.
		/// </summary>
		public string DurationDisplay => $"{this.Duration.TotalSeconds:F2} {LocalizationHelper.GetByKey("Title.Common.SecondsAbreviated")}";

		/// <summary>
		/// Gets or sets sound playback order within group.
		/// </summary>
		public int Order
		{
			get { return this._order; }
			set { this.SetField(ref this._order, value, "Order", "OrderDisplay"); }
		}

		/// <summary>
		/// Gets playback order formatted as string.
		/// </summary>
		public string OrderDisplay => $"{this.Order}.";

		/// <summary>
		/// Gets or sets a value indicating whether current sound is background sound played in current scenario.
		/// </summary>
		public bool IsBackSound
		{
			get { return this._isBackSound; }
			set { this.SetField(ref this._isBackSound, value, "IsBackSound"); }
		}

		/// <summary>
		/// Get information about sound file description and condition.
		/// </summary>
		public string Details
		{
			get { return this._details; }
			set { this.SetField(ref this._details, value, "Details"); }
		}

		public int ConditionTimeValueSeconds
		{
			get { return this._conditionTimeValueSeconds; }
			set { this.SetField(ref this._conditionTimeValueSeconds, value, "ConditionTimeValueSeconds"); }
		}

		public ObservableCollection<EnvironmentSoundEditViewModel> Sounds
		{
			get { return this._sounds; }
			set { this.SetField(ref this._sounds, value, "Sounds"); }
		}

		private void FillSounds()
		{
			var teams = new System.Collections.Generic.List<TeamValue>() { TeamValue.Red, TeamValue.Blue, TeamValue.Yellow, TeamValue.Green };
			if (FilePath.Contains("bomb"))
			{
				teams.Add(TeamValue.NeutralBomb);
			}

			Sounds = new ObservableCollection<EnvironmentSoundEditViewModel>(teams.Select(x => new EnvironmentSoundEditViewModel(this.GetFullFilePath(this.FilePath, x), this.ScenarioId, this.IsOn, this.Order, this.IsBackSound, _playback)));
		}

		private string GetFullFilePath(string filePath, TeamValue team)
		{
			var lan = LanguageManager.Instance.CurrentLanguage.Name;
			filePath = filePath.Replace("%team%", team.ToString().ToLower());
			filePath = filePath.Replace("%lang%", lan.Replace('-', '_').ToLower());
			return Path.Combine(PathManager.ObrefenSoundsDirectory, "Environment", filePath);
		}
	}
}
