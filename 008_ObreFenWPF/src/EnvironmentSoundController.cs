/*
 * Plays a game's environment audio: a start sound, looping background tracks, game-time sounds
 * checked once a second, sounds for device statistic updates, and end-game sounds. PreloadPlayer
 * must run first each round. It resets the sound lists, picks the output device and builds the
 * AudioEngine. PlayStartGameSound then starts the background and the timer once the start sound
 * ends, or at once if none plays. PlayEndGameSound finishes the round, and the _disabled flag
 * blocks later device-event sounds. Engine playback events, the timer thread and Task.Run all
 * share the same fields with no locking.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;
using ILog = ObreFen.Common.ILog;

namespace ObreFen.WPF
{
    public class EnvironmentSoundController : IDisposable
    {
        private ILog _serverLog = LogManager.ServerLog;

        private GameStatisticViewModel _currentGameStats;
        private IGameStateProvider _gameStateProvider;

        /// <summary>
        /// Rebuilt by every PreloadPlayer call, even when sounds are off; it is then an engine with
        /// no files and no device.
        /// </summary>
        private AudioEngine _playbackEngine;
        private System.Timers.Timer _recurrentEventsTimer;

        /// <summary>
        /// Set when preload fails or the end-game sequence starts; blocks device-event sounds and
        /// the start sound until the next successful preload clears it.
        /// </summary>
        private bool _disabled = false;
        /// <summary>
        /// Cleared only in OnEndGameSoundsEnded, so a start sound disabled for one round stays
        /// disabled if the end-game sounds never finish playing.
        /// </summary>
        private bool _startSoundDisabledForRound = false;

        private List<ISoundsEnvironmentDataContract> _deviceEventSoundConditions = new List<ISoundsEnvironmentDataContract>();
        private List<ISoundsEnvironmentDataContract> _recurrentConditions = new List<ISoundsEnvironmentDataContract>();
        private List<ISoundsEnvironmentDataContract> _endGameSounds = new List<ISoundsEnvironmentDataContract>();

        private string _scenarioLocalization;
        /// <summary>
        /// Set to true by every preload that gets past the sounds-off check, so PlayEndGameSound
        /// waits for a playing foreground sound before the end sounds start.
        /// </summary>
        private bool _waitForegroundEnded = false;

        /// <summary>
        /// Game duration seen on the last timer tick; equal values mean the game clock has not
        /// moved, and the tick does nothing.
        /// </summary>
        private TimeSpan _lastCheckedGameDuration = TimeSpan.Zero;
        private ISoundsEnvironmentDataContract _startGameSound;

        public EnvironmentSoundController()
        {

        }

        /// <summary>
        /// Returns anyEvent = false only when a start sound exists and its lead time is longer than
        /// the given delay; the caller then gets that lead time as the delay it needs. For example,
        /// a delay of 3 s and a TimeBeforeEvent of 5 s give (false, 5 s). Every other path,
        /// including any exception, returns (true, zero).
        /// </summary>
        public async Task<(bool anyEvent, TimeSpan delayBeforeStart)> PreloadPlayer(ISoundSettingsGeneralDataContract generalSettings,
            List<ISoundsEnvironmentDataContract> sounds,
            bool shuffleSounds,
            IScenarioDataContract scenario,
            GameFinishConditionController finishConditionController, TimeSpan delayBeforeStart, TimeSpan gameDuration)
        {
            try
            {
                _lastCheckedGameDuration = TimeSpan.Zero;
                _deviceEventSoundConditions = new List<ISoundsEnvironmentDataContract>();
                _recurrentConditions = new List<ISoundsEnvironmentDataContract>();
                _endGameSounds = new List<ISoundsEnvironmentDataContract>();
                _startGameSound = null;

                // Culture names such as "en-US" become "en_US"; this value names the localized
                // Environment sound folder and is passed to every later GetFullPath call.
                _scenarioLocalization = LanguageManager.Instance.CurrentLanguage.Name.Replace("-", "_");
                string overridePath = Path.Combine(PathManager.ObrefenSoundsDirectory, "Environment", _scenarioLocalization);
                if (!generalSettings.SoundsOn || !Directory.Exists(overridePath))
                {
                    // An engine with no files keeps StopAll and the playback calls usable even
                    // when the sound folder or the sound setting is missing.
                    _playbackEngine = new AudioEngine(new List<string>(), null, 0, 0);
                    return (true, TimeSpan.Zero);
                }

                var device = await InitOutputDevice(generalSettings);

                var backroundFiles = InitBackgroundSounds(generalSettings, sounds, shuffleSounds);
                InitEventsSounds(generalSettings, sounds, gameDuration);
                _waitForegroundEnded = true;

                _playbackEngine = new AudioEngine(backroundFiles, device, generalSettings.VolumeGeneral, generalSettings.VolumeBackOnEvent);
                _disabled = false;

                if (_startGameSound != null && File.Exists(_startGameSound.GetFullPath(scenario.LocalizationCode, TeamValue.Common)))
                {
                    var condition = _startGameSound.Condition as GeneralEventSoundCondition;
                    if (delayBeforeStart < condition.TimeBeforeEvent)
                    {
                        return (false, condition.TimeBeforeEvent);
                    }
                }

                return (true, TimeSpan.Zero);
            }
            catch
            {
                // Any failure during preload turns event sounds off for the round instead of
                // stopping the game start.
                _disabled = true;
                return (true, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Returns null when no device ID is set or the saved ID is not among the current audio
        /// render devices.
        /// </summary>
        private async Task<DeviceInformation> InitOutputDevice(ISoundSettingsGeneralDataContract generalSettings)
        {
            string deviceId = generalSettings.OutputDeviceId;
            DeviceInformation device = null;
            if (!deviceId.Empty())
            {
                Dictionary<string, DeviceInformation> devices = await GetDevices();
                if (devices.ContainsKey(deviceId))
                {
                    device = devices[deviceId];
                }
            }

            return device;
        }

        private List<string> InitBackgroundSounds(ISoundSettingsGeneralDataContract generalSettings, List<ISoundsEnvironmentDataContract> sounds, bool shuffleSounds)
        {
            var backroundFiles = new List<string>();
            if (!generalSettings.BackgroundSoundsOn)
            {
                return backroundFiles;
            }

            // Background tracks are ordered by PlayOrder before any shuffle and resolved without
            // localization, using the Common team path.
            backroundFiles = sounds
                    .Where(x => x.IsOn &&
                           x.SoundType == EnvironmentSoundType.Background &&
                           x.IsOn)
                    .OrderBy(x => x.PlayOrder)
                    .Select(x => x.GetFullPath("", TeamValue.Common))
                    .ToList();

            if (shuffleSounds)
            {
                backroundFiles.Shuffle();
            }

            return backroundFiles;
        }

        /// <summary>
        /// Fills the three event lists and the start sound from the enabled sounds; when event
        /// sounds are off, every list stays empty and the start sound stays null.
        /// </summary>
        private void InitEventsSounds(ISoundSettingsGeneralDataContract generalSettings, List<ISoundsEnvironmentDataContract> sounds, TimeSpan gameDuration)
        {
            if (!generalSettings.EventSoudsOn)
            {
                return;
            }

            _deviceEventSoundConditions = sounds.Where(x => x.IsOn && x.SoundType == EnvironmentSoundType.Event && x.Condition.ConditionType == EnvironmentSoundConditionType.DeviceEvent).ToList();
            _recurrentConditions = sounds.Where(x => x.IsOn && x.SoundType == EnvironmentSoundType.Event &&
            x.Condition.ConditionType == EnvironmentSoundConditionType.GameTime).ToList();

            // If any enabled non-Half game-time sound fires within 5 s of mid-game, every
            // Half-type sound is dropped so that two sounds do not overlap. For example, with a
            // 600 s game, halfRound is 300, and a sound at 302 s before the end gives |300 - 302|
            // = 2 < 5.
            var halfRound = gameDuration.TotalSeconds / 2;

            var halfGameConditions = _recurrentConditions.
                Select(x => new { Condition = x.Condition as GameTimeSoundCondition, Source = x });

            if (halfGameConditions.Where(x => x.Source.IsOn &&
                x.Condition.TimeConditionType != GameTimeSoundConditionType.Half &&
                x.Condition.TimeBeforeEndGame.TotalSeconds < gameDuration.TotalSeconds &&
                Math.Abs(halfRound - x.Condition.TimeBeforeEndGame.TotalSeconds) < 5).Count() > 0)
            {
                foreach (var cond in halfGameConditions.Where(x => x.Condition.TimeConditionType == GameTimeSoundConditionType.Half).ToList())
                {
                    _recurrentConditions.Remove(cond.Source);
                }
            }

            // Only the first matching StartGame sound is kept; all EndGame sounds are kept, in
            // PlayOrder.
            _startGameSound = sounds.FirstOrDefault(x => x.IsOn && x.Condition is GeneralEventSoundCondition eventCondition && eventCondition.Event == GameEventType.StartGame);
            _endGameSounds = sounds.
                Where(x => x.IsOn && x.Condition is GeneralEventSoundCondition eventCondition && eventCondition.Event == GameEventType.EndGame).
                OrderBy(x => x.PlayOrder).ToList();
        }

        public void DisableStartSound()
        {
            if (_startGameSound == null)
            {
                return;
            }

            _startSoundDisabledForRound = true;
        }

        /// <summary>
        /// The stats and state provider stored here are read later by the timer, the device-event
        /// handler and the end-game sounds, so this call must come before any of them.
        /// </summary>
        public void PlayStartGameSound(TimeSpan startDelay, IGameStateProvider gameStateProvider, GameStatisticViewModel currentStats)
        {
            _currentGameStats = currentStats;
            _gameStateProvider = gameStateProvider;
            if (_startGameSound == null)
            {
                OnStartGameSoundEnded();
                return;
            }

            var condition = _startGameSound.Condition as GeneralEventSoundCondition;
            if (!File.Exists(_startGameSound.GetFullPath(_scenarioLocalization, TeamValue.Common)) || _disabled || _startSoundDisabledForRound)
            {
                OnStartGameSoundEnded();
                return;
            }

            // The sound starts TimeBeforeEvent ahead of game start; for example, a 10 s start
            // delay and a 4 s lead give a 6 s sleep.
            var waitSec = startDelay - condition.TimeBeforeEvent;

            Task.Run(() =>
            {
                // Subscribed before playback starts so the end of the start sound triggers the
                // background and the timer.
                _playbackEngine.ForegroundSoundEnded += OnStartGameSoundEnded;

                Thread.Sleep(waitSec);
                _playbackEngine.PlayEventSound(_startGameSound.GetFullPath(_scenarioLocalization, TeamValue.Common));
            });
        }

        /// <summary>
        /// Also called directly when no start sound plays, so the background and the timer start in
        /// every case.
        /// </summary>
        private void OnStartGameSoundEnded()
        {
            _playbackEngine.StartBackground();
            StartRecurrentEventsTimer();
            _playbackEngine.ForegroundSoundEnded -= OnStartGameSoundEnded;
        }

        private void StartRecurrentEventsTimer()
        {
            // Ticks every second on a thread-pool thread; each tick reads a frozen copy of the
            // game state.
            _recurrentEventsTimer = new System.Timers.Timer(1000);
            _recurrentEventsTimer.Elapsed += CheckAndPlayRecurrentEvents;
            _recurrentEventsTimer.Start();
        }

        private void StopRecurrentEventsTimer()
        {
            if (_recurrentEventsTimer == null)
            {
                return;
            }

            _recurrentEventsTimer.Stop();
            _recurrentEventsTimer.Elapsed -= CheckAndPlayRecurrentEvents;
            _recurrentEventsTimer.Dispose();
            _recurrentEventsTimer = null;
        }

        /// <summary>
        /// Plays every matching game-time sound, in PlayOrder, as one batch. Files are resolved for
        /// the current leader team, or White when the round has no leader.
        /// </summary>
        private void CheckAndPlayRecurrentEvents(object sender, System.Timers.ElapsedEventArgs e)
        {
            var frozenState = _gameStateProvider.ToFrozenState();
            string message = $"Enter checking reccurent events {sender.GetHashCode()}; duration {frozenState.GameDuration}; ";

            if (_lastCheckedGameDuration == frozenState.GameDuration)
            {
                message += $" ignore check";
                return;
            }

            _lastCheckedGameDuration = frozenState.GameDuration;

            var soundsSource = _recurrentConditions.
                Where(x => x.Condition.IsMatchToPlay(frozenState, null)).
                OrderBy(x => x.PlayOrder);

            // soundsSource is a deferred query, so Count, Join and Select each run IsMatchToPlay
            // again on the same frozen state.
            if (soundsSource.Count() == 0)
            {
                message += $" no sounds to play";
                return;
            }

            string sounds = string.Join(";", soundsSource.Select(x => x.Condition.GetDesctiption()));

            message += $" sounds: {sounds};";

            var leaderTeam = TeamValue.White;
            if (RoundHasLeaderTeam(_currentGameStats))
            {
                leaderTeam = _currentGameStats.LeaderTeam.Color;
            }
            
            message += $" leader: {leaderTeam}";
            var files = soundsSource.Select(x => x.GetFullPath(_scenarioLocalization, leaderTeam));
            _playbackEngine.PlayEventSound(files.ToList(), true);
        }

        /// <summary>
        /// With no end sounds, or when playback is already disabled, it only stops the timer.
        /// </summary>
        public void PlayEndGameSound(bool forceEndSound)
        {
            forceEndSound = false;
            if (_endGameSounds.Count == 0 || _disabled)
            {
                StopRecurrentEventsTimer();
                return;
            }

            Thread.Sleep(1000);

            // Set before the end sounds play, so device-event sounds stop for the rest of the
            // round.
            _disabled = true;
            _playbackEngine.StopBackground();
            // If a foreground sound is still playing, the end sounds wait for its
            // ForegroundSoundEnded event instead of cutting it off.
            if (_waitForegroundEnded && !forceEndSound && _playbackEngine.ForegroundPlaybackState == PlaybackState.Playing)
            {
                _playbackEngine.ForegroundSoundEnded += PlayEndGameSoundInner;
                return;
            }
            PlayEndGameSoundInner();
        }

        private void PlayEndGameSoundInner()
        {
            // Unsubscribes first so one ForegroundSoundEnded event cannot start the end sounds
            // twice.
            _playbackEngine.ForegroundSoundEnded -= PlayEndGameSoundInner;
            var leaderTeam = TeamValue.White;
            if (RoundHasLeaderTeam(_currentGameStats))
            {
                leaderTeam = _currentGameStats.LeaderTeam.Color;
            }
            var files = _endGameSounds.Select(x => x.GetFullPath(_scenarioLocalization, leaderTeam));
            _playbackEngine.ForegroundSoundEnded += OnEndGameSoundsEnded;
            _playbackEngine.PlayEventSound(files.ToList(), true);
        }

        /// <summary>
        /// A leader counts only if teams exist, a leader is set, and the devices show some
        /// activity; a round where all shot, revival, capture and treatment counts are zero yields
        /// White.
        /// </summary>
        private bool RoundHasLeaderTeam(GameStatisticViewModel currentGameStats)
        {
            return currentGameStats.TeamsStatistic.Count() > 0 && currentGameStats.LeaderTeam != null &&
                currentGameStats.TeamsStatistic.SelectMany(x => x.DevicesStatistic).Sum(x => x.ShotsCount + x.RevivalsCount + x.DeviceCapturingsCount + x.TreatmentsCount) > 0;
        }

        /// <summary>
        /// Final step of the round: it stops all audio, allows the start sound again and stops the
        /// timer.
        /// </summary>
        private void OnEndGameSoundsEnded()
        {
            _playbackEngine.ForegroundSoundEnded -= OnEndGameSoundsEnded;
            _playbackEngine.StopAll();
            _startSoundDisabledForRound = false;
            StopRecurrentEventsTimer();
        }

        public void StopAll()
        {
            _playbackEngine?.StopAll();
        }

        /// <summary>
        /// Device updates pick files for the opponent team's color; other updates use White.
        /// </summary>
        public void CheckAndPlayEnvironmentEventSound(IStatisticUpdateContract update)
        {
            if (_disabled)
            {
                return;
            }

            var soundsToPlay = _deviceEventSoundConditions.Where(x => x.Condition.IsMatchToPlay(_gameStateProvider, update)).OrderBy(x => x.PlayOrder);
            if (soundsToPlay.Count() == 0)
            {
                return;
            }
            var updateModel = (update as IDeviceStatisticUpdateContract);
            var teamColor = update.IsDeviceUpdate ? updateModel.OpponentTeamColor : TeamValue.White;
            var files = soundsToPlay.Select(x => x.GetFullPath(_scenarioLocalization, teamColor));
            _playbackEngine.PlayEventSound(files.ToList(), false);
        }

        public async Task<Dictionary<string, string>> GetDevicesForSelection()
        {
            // The empty key stands for the system default device, matching an empty
            // OutputDeviceId, for which InitOutputDevice picks no device.
            var devices = (await GetDevices()).ToDictionary(k => k.Key, v => v.Value.Name);
            devices.Add("", "Default system");

            return devices;
        }

        public async Task<Dictionary<string, DeviceInformation>> GetDevices()
        {
            var devices = (await DeviceInformation.FindAllAsync(MediaDevice.GetAudioRenderSelector())).ToDictionary(k => k.Id, v => v);
            return devices;
        }

        public void Dispose()
        {
        }
    }
}
