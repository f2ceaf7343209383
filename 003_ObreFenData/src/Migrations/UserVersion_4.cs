using System;
using System.IO;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;

namespace ObreFen.Data.Migrations
{
    /// <summary>
    /// Gives every scenario its game finish condition (the game's duration; an int, as the scenario editor reads it)
    /// and the frags counts that the frags conditions end a game at (a byte each), and adds the general start-of-game
    /// and end-of-game sounds, each a silent placeholder from the program's Resources copied into every language's folder
    /// under the environment sounds folder (so those folders, which the sound screens and EnvironmentSoundController use, exist).
    /// </summary>
    [MigrationVersion(4)]
    public class UserVersion_4 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                ScenarioParameterData.Insert(new[]
                {
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.GameFinishConditionType, Scenario = scenario, HasSign = true, Value = BitConverter.GetBytes((int)GameFinishConditionType.GameDuration) },
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.FragsPlayerCount, Scenario = scenario, Value = new byte[] { 10 } },
                    new ScenarioParameterData { Code = (uint)ParametersIdentity.Parameters.FragsTeamCount, Scenario = scenario, Value = new byte[] { 50 } }
                });
            }

            InsertGeneralSound(GameEventType.StartGame, "StartGame", 1);
            InsertGeneralSound(GameEventType.EndGame, "EndGame", 2);
        }

        private static void InsertGeneralSound(GameEventType gameEvent, string name, int order)
        {
            var placeholder = Path.Combine(AppContext.BaseDirectory, PathManagerVariables.ResourcePath, "SilentPlaceholder.wav");
            foreach (var language in LanguageManager.SupportedLanguages)
            {
                var folder = Directory.CreateDirectory(Path.Combine(PathManager.ObrefenSoundsDirectory, "Environment", language.Replace('-', '_').ToLower()));
                var target = Path.Combine(folder.FullName, name + ".wav");
                if (!File.Exists(target))
                {
                    File.Copy(placeholder, target);
                }
            }

            SoundsEnvironmentData.Insert(new SoundsEnvironmentData
            {
                FilePath = Path.Combine("%lang%", name + ".wav"),
                DescriptionKey = "EnvironmentSounds." + name,
                IsOn = true,
                PlayOrder = order,
                SoundType = EnvironmentSoundType.Event,
                ConditionType = EnvironmentSoundConditionType.GeneralEvent,
                ConditionEvent = gameEvent
            });
        }
    }
}
