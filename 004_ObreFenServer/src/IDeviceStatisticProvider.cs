/*
 * Contract for per-game statistics: reading starts with a game id and start time, stops by id, and
 * exposes the collected events plus the current device state.
 */
using System;
using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.Server
{
    public interface IDeviceStatisticProvider : IPlayableDeviceContract, IDeviceContract, IDisposable, IBatchItem
    {
        void StartReadingStatistic(Guid gameId, DateTime gameStartTime);
        IList<IDeviceEvent> GetGameStatistic();
        void StopReadingStatistic(Guid gameId);
        int GetWeaponsBulletsCount();
        bool GetVampireMode();
        IDeviceCurrentStateData GetCurrentState();
    }
}
