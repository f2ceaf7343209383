/*
 * Maps each statistic event type to the points a scenario awards for it, reading one scenario
 * parameter for each event.
 */
using System;
using System.Collections.Generic;

namespace ObreFen.Common
{
    public static class ScenarioExtension
    {
        /// <summary>
        /// The scenario's points per statistic event, read from its server-side parameters; a
        /// parameter the scenario lacks gives 0.
        /// </summary>
        public static Dictionary<GameEventType, int> GetScenarioEventPoint(this IScenarioDataContract scenario)
        {
            // The default of 0 means a scenario that lacks a point parameter scores that event as
            // nothing, rather than failing.
            int Points(ParametersIdentity.Parameters id) => scenario.GetScenarioParameter(id, 0);

            // FlagAction and LogicalDiffuseDevice both read FlagSetPoints. Event types not listed
            // here are absent, so indexing the result with one throws KeyNotFoundException. Adding
            // the same key twice in this initializer would throw ArgumentException.
            return new Dictionary<GameEventType, int>
            {
                { GameEventType.Deaths, Points(ParametersIdentity.Parameters.DeathPoints) },
                { GameEventType.EnemiesCountChanged, Points(ParametersIdentity.Parameters.FragPoints) },
                { GameEventType.FragsCountChanged, Points(ParametersIdentity.Parameters.KillTeammatePoints) },
                { GameEventType.HitsCountChanged, Points(ParametersIdentity.Parameters.HitPoints) },
                { GameEventType.RevivalsCountChanged, Points(ParametersIdentity.Parameters.RevivePoints) },
                { GameEventType.FlagAction, Points(ParametersIdentity.Parameters.FlagSetPoints) },
                { GameEventType.DeviceCapturing, Points(ParametersIdentity.Parameters.DeviceCapturingPoints) },
                { GameEventType.DeviceDestructed, Points(ParametersIdentity.Parameters.DeviceDestroyPoints) },
                { GameEventType.DeviceCaptured, Points(ParametersIdentity.Parameters.DeviceKeepingPoints) },
                { GameEventType.DeviceExploded, Points(ParametersIdentity.Parameters.DeviceExplosionPoints) },
                { GameEventType.LogicalDiffuseDevice, Points(ParametersIdentity.Parameters.FlagSetPoints) }
            };
        }
    }
}
