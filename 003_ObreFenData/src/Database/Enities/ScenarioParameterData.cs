/*
 * A scenario's stored parameter value.
 */
using LiteDB;
using ObreFen.Data.Database.Enities.Base;

namespace ObreFen.Data.Database.Enities
{
    public class ScenarioParameterData : ParameterDataBase<ScenarioParameterData>
    {
        [BsonRef]
        public ScenarioData Scenario { get; set; }

        /// <summary>
        /// Makes a new row with the same code, value array and flags, attached to the given
        /// scenario.
        /// </summary>
        public ScenarioParameterData Copy(ScenarioData scenario)
        {
            var copy = CopyValue();
            copy.Scenario = scenario;
            return copy;
        }
    }
}
