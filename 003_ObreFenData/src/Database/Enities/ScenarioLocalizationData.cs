/*
 * A scenario's display name and description in one language, tied to its scenario.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class ScenarioLocalizationData : LocalizationDataBase<ScenarioLocalizationData>
    {
        [BsonRef]
        public ScenarioData Scenario { get; set; }
    }
}
