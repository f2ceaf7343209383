/*
 * Venue (environment) sounds and device sound files. An environment sound is a file under
 * <sounds>/Environment whose path may hold %lang% and %team%, played in the background or when its
 * condition matches: a general game event (start, end; played TimeBeforeEvent ahead), a device
 * event during the game, or a point of the game time (its half, or a time before the end, checked
 * once a second against the remaining time). The general settings switch the sounds and set their
 * volumes and output device. Device sound files are the weapon, effect and voice packs written
 * to a device.
 */
using System;
using System.IO;

namespace ObreFen.Common
{
    public enum SoundFileGroupType
    {
        Weapon,
        Effects,
        Voice
    }

    public enum Gen2SoundFileType
    {
        Weapon,
        Effects,
        VoiceRu,
        VoiceAlternative
    }

    public enum EnvironmentSoundType
    {
        Background,
        Event
    }

    public enum EnvironmentSoundConditionType
    {
        GeneralEvent,
        DeviceEvent,
        GameTime
    }

    public enum GameTimeSoundConditionType
    {
        Half,
        BeforeEnd
    }

    public interface IEnvironmentSoundCondition
    {
        EnvironmentSoundConditionType ConditionType { get; }
        bool IsMatchToPlay(IGameStateProvider state, IStatisticUpdateContract update);
        string GetDesctiption();
    }

    public class GeneralEventSoundCondition : IEnvironmentSoundCondition
    {
        public GeneralEventSoundCondition(GameEventType @event, TimeSpan timeBeforeEvent)
        {
            Event = @event;
            TimeBeforeEvent = timeBeforeEvent;
        }

        public virtual EnvironmentSoundConditionType ConditionType => EnvironmentSoundConditionType.GeneralEvent;
        public GameEventType Event { get; }
        public TimeSpan TimeBeforeEvent { get; }

        public bool IsMatchToPlay(IGameStateProvider state, IStatisticUpdateContract update)
        {
            return update is IDeviceStatisticUpdateContract deviceUpdate && deviceUpdate.EventType == Event;
        }

        public string GetDesctiption() => $"{ConditionType} {Event}";
    }

    public class DeviceEventSoundCondition : GeneralEventSoundCondition
    {
        public DeviceEventSoundCondition(GameEventType @event) : base(@event, TimeSpan.Zero)
        {
        }

        public override EnvironmentSoundConditionType ConditionType => EnvironmentSoundConditionType.DeviceEvent;
    }

    public class GameTimeSoundCondition : IEnvironmentSoundCondition
    {
        public GameTimeSoundCondition(GameTimeSoundConditionType timeConditionType, TimeSpan timeBeforeEndGame)
        {
            TimeConditionType = timeConditionType;
            TimeBeforeEndGame = timeBeforeEndGame;
        }

        public EnvironmentSoundConditionType ConditionType => EnvironmentSoundConditionType.GameTime;
        public GameTimeSoundConditionType TimeConditionType { get; }
        public TimeSpan TimeBeforeEndGame { get; }

        /// <summary>Matches in the second of a running game whose remaining time is the condition's point.</summary>
        public bool IsMatchToPlay(IGameStateProvider state, IStatisticUpdateContract update)
        {
            if (state == null || state.GameState != GameStateType.Started || state.IsGameFinished)
                return false;
            var point = TimeConditionType == GameTimeSoundConditionType.Half
                ? state.InitialGameDuration.TotalSeconds / 2
                : TimeBeforeEndGame.TotalSeconds;
            return (int)state.GameDuration.TotalSeconds == (int)point;
        }

        public string GetDesctiption() => $"{ConditionType} {TimeConditionType} {TimeBeforeEndGame}";
    }

    public interface ISoundsEnvironmentDataContract : IDbDataContract
    {
        int? ScenarioId { get; }
        string FilePath { get; }
        string DescriptionKey { get; }
        bool IsOn { get; }
        int PlayOrder { get; }
        EnvironmentSoundType SoundType { get; }
        IEnvironmentSoundCondition Condition { get; }
    }

    public interface ISoundSettingsGeneralDataContract
    {
        bool SoundsOn { get; }
        bool BackgroundSoundsOn { get; }
        bool EventSoudsOn { get; }
        decimal VolumeGeneral { get; }
        decimal VolumeBackOnEvent { get; }
        string OutputDeviceId { get; }
    }

    public static class SoundsEnvironmentExtension
    {
        /// <summary>The sound's file for a language (its files are named in the ru_ru form) and a team.</summary>
        public static string GetFullPath(this ISoundsEnvironmentDataContract sound, string localization, TeamValue team)
        {
            var filePath = sound.FilePath.Replace("%team%", team.ToString().ToLower()).Replace("%lang%", localization.Replace('-', '_').ToLower());
            return Path.Combine(PathManager.ObrefenSoundsDirectory, "Environment", filePath);
        }
    }
}

namespace ObreFen.Common.Interfaces
{
    /// <summary>A sound pack file to write to a device.</summary>
    public interface ISoundFileData
    {
        uint Id { get; }
        SoundFileGroupType GroupType { get; }
        WeaponType? WeaponType { get; }
        LanguageType? LanguageType { get; }
        uint LocalFileSize { get; }
        byte[] FileData { get; }
    }
}
