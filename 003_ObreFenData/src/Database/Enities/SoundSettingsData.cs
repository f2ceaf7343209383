/*
 * The venue sound settings: one row of general settings (a new row holds the defaults: all sounds
 * on, full volume, background at half while an event sound plays) and the environment sounds,
 * general (no scenario) or a scenario's start and background sounds, each with the condition it
 * plays on kept as its type, game event, game time point and time in seconds.
 */
using System;
using LiteDB;
using ObreFen.Common;

namespace ObreFen.Data.Database.Enities
{
    public class SoundSettingsGeneralData : BaseModel<SoundSettingsGeneralData>, ISoundSettingsGeneralDataContract
    {
        public bool SoundsOn { get; set; } = true;
        public bool BackgroundSoundsOn { get; set; } = true;
        public bool EventSoudsOn { get; set; } = true;
        public decimal VolumeGeneral { get; set; } = 1;
        public decimal VolumeBackOnEvent { get; set; } = 0.5m;
        public string OutputDeviceId { get; set; }
    }

    public class SoundsEnvironmentData : BaseModel<SoundsEnvironmentData>, ISoundsEnvironmentDataContract
    {
        public int? ScenarioId { get; set; }
        public string FilePath { get; set; }
        public string DescriptionKey { get; set; }
        public bool IsOn { get; set; }
        public int PlayOrder { get; set; }
        public EnvironmentSoundType SoundType { get; set; }
        public EnvironmentSoundConditionType? ConditionType { get; set; }
        public GameEventType ConditionEvent { get; set; }
        public GameTimeSoundConditionType ConditionTimeType { get; set; }
        public int ConditionTimeSeconds { get; set; }

        [BsonIgnore]
        public IEnvironmentSoundCondition Condition
        {
            get
            {
                switch (ConditionType)
                {
                    case EnvironmentSoundConditionType.GeneralEvent:
                        return new GeneralEventSoundCondition(ConditionEvent, TimeSpan.FromSeconds(ConditionTimeSeconds));
                    case EnvironmentSoundConditionType.DeviceEvent:
                        return new DeviceEventSoundCondition(ConditionEvent);
                    case EnvironmentSoundConditionType.GameTime:
                        return new GameTimeSoundCondition(ConditionTimeType, TimeSpan.FromSeconds(ConditionTimeSeconds));
                    default:
                        return null;
                }
            }
        }
    }
}
