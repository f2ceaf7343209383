namespace ObreFen.WPF
{
	using System;
	using ObreFen.Common;
	using Microsoft.WindowsAPICodePack.Shell;
	using Windows.Storage;
	using System.IO;
	using System.Windows.Forms;
	using System.Threading;
	using System.Linq;

	/// <summary>
	/// Represent model of environment sound.
	/// </summary>
	internal class EnvironmentSoundEditViewModel : BaseViewModel, IEnvironmentSoundEditViewModel
	{
		private readonly IPlaybackGroup _playback;

		private string _filePath;

		private string _fileName;

		private bool _isValid;

		private bool _isOn;

		private TimeSpan _duration;

		private int _order;

		private bool _isBackSound;

		private bool _isPlaying;

		private string _details;

		private int _conditionTimeValueSeconds;

		/// <summary>
		/// Initializes a new instance of the <see cref="EnvironmentSoundEditViewModel"/> class.
		/// </summary>
		/// <param name="source">Data contract.</param>
		public EnvironmentSoundEditViewModel(ISoundsEnvironmentDataContract source, IPlaybackGroup playback)
		{
			this.Id = source.Id;
			this.ScenarioId = source.ScenarioId;
			this.FilePath = this.GetFullFilePath(source.FilePath, TeamValue.White);
			this.FileName = Path.GetFileName(this.FilePath);
			this.IsValid = File.Exists(this.FilePath);
			this.IsOn = source.IsOn;
			this.Order = source.PlayOrder;
			this.Condition = source.Condition;
			this.IsBackSound = source.ScenarioId != null && source.SoundType != EnvironmentSoundType.Event;
			var description = string.Empty;
			if (!source.DescriptionKey.Empty())
			{
				description = LocalizationHelper.GetByKey(string.Concat("Title.", source.DescriptionKey));
			}

			this.Details = description + " " + Environment.NewLine;

			_playback = playback;
			_playback.PlaylistEnded += () => { IsPlaying = false; };

			if (this.IsValid)
			{
				this.RefreshDuration();
			}

			this.PlaySoundCommand = new RelayCommand(o => this.PlayStopSound());
			this.ReplaceSoundCommand = new RelayCommand(o => this.ReplaceSound());
			this.HasChanges = false;
		}

		public EnvironmentSoundEditViewModel(string fullFilePath, int? scenarioId, bool isOn, int order, bool isBackground, IPlaybackGroup playback)
		{
			this.ScenarioId = scenarioId;
			this.FilePath = fullFilePath;
			this.FileName = Path.GetFileName(this.FilePath);
			this.IsValid = System.IO.File.Exists(this.FilePath);
			this.IsOn = isOn;
			this.Order = order;
			this.IsBackSound = isBackground;
			this.Details = FilePath ?? string.Empty;
			this.HasChanges = true;
			
			_playback = playback;
			_playback.PlaylistEnded += () => { IsPlaying = false; };
			_playback.PlaylistStopped += () => { IsPlaying = false;  };

			if (this.IsValid)
			{
				this.RefreshDuration();
			}

			this.PlaySoundCommand = new RelayCommand(o => this.PlayStopSound());
			this.ReplaceSoundCommand = new RelayCommand(o => this.ReplaceSound());
		}

		/// <summary>
		/// PlaySoundCommand.
		/// </summary>
		public RelayCommand PlaySoundCommand { get; }

		/// <summary>
		/// ReplaceSoundCommand.
		/// </summary>
		public RelayCommand ReplaceSoundCommand { get; }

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
		public bool HasChanges { get; set; }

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
			set
			{
				this.SetField(ref this._filePath, value, "FilePath");
				this.HasChanges = true;
			}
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
		/// Gets or sets a value indicating whether sound file exists.
		/// </summary>
		public bool IsValid
		{
			get { return this._isValid; }
			set { this.SetField(ref this._isValid, value, "IsValid"); }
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
		/// Gets sound file length.
		/// </summary>
		public TimeSpan Duration
		{
			get { return this._duration; }
			set { this.SetField(ref this._duration, value, "Duration", "DurationDisplay"); }
		}

		/// <summary>
		/// Gets sound file length formatted as string.
		/// </summary>
		public string DurationDisplay => $"{this.Duration.TotalSeconds:F2} {LocalizationHelper.GetByKey("Title.Common.SecondsAbreviated")}";

		/// <summary>
		/// Gets or sets sound playback order within group.
		/// </summary>
		public int Order
		{
			get { return this._order; }
			set
			{
				this.SetField(ref this._order, value, "Order", "OrderDisplay");
				this.HasChanges = true;
			}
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
		/// Gets or sets a value indicating whether sound file is playing.
		/// </summary>
		public bool IsPlaying
		{
			get { return this._isPlaying; }
			set { this.SetField(ref this._isPlaying, value, "IsPlaying"); }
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
			set
			{
				this.SetField(ref this._conditionTimeValueSeconds, value, "ConditionTimeValueSeconds");
				this.HasChanges = true;
			}
		}


		private void PlayStopSound()
		{
			var play = !IsPlaying;
			if (_playback.PlaybackState == PlaybackState.Playing)
			{
				_playback.Stop(false);
				IsPlaying = false;
			}

			if (!play)
			{
				return;
			}

			if (File.Exists(FilePath))
			{
				_playback.AddToPlaylist(FilePath);
				if (_playback.PlaybackState != PlaybackState.Playing)
				{
					_playback.Play();
				}

				IsPlaying = true;
			}
		}

		private void ReplaceSound()
		{
			var fileName = string.Empty;
			using (var dialog = new OpenFileDialog())
			{
				dialog.Filter = "MP3 files|*.mp3|WAV files|*.wav";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					fileName = dialog.FileName;
				}
			}

			if (fileName.Empty())
			{
				return;
			}

			if (File.Exists(fileName))
			{
				var tempPath = FilePath + ".tmp";
				try
				{
					File.Copy(fileName, tempPath, true);
					if (File.Exists(FilePath))
					{
						File.Replace(tempPath, FilePath, null);
					}
					else
					{
						File.Move(tempPath, FilePath);
					}
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					return;
				}

				Thread.Sleep(1000);
				IsValid = File.Exists(FilePath);
				RefreshDuration();
			}
		}

		private void RefreshDuration()
		{
			using (var shellFile = ShellObject.FromParsingName(FilePath))
			{
				var propDuration = shellFile.Properties.System.Media.Duration;
				var ticks = (ulong?)propDuration.ValueAsObject;
				Duration = TimeSpan.FromTicks((long?)ticks ?? 0);
			}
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
