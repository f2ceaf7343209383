/*
 * Delegates for statistic processing: one yields a device's order and points, the other yields
 * rate points per team.
 */
using ObreFen.Common;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ObreFen.Server.Statistic
{
    internal delegate (byte order, byte points) DevicePlaceProcessingHandler(TeamValue teamColor, PhysicalAddress deviceId);
    internal delegate Dictionary<TeamValue, int> TeamsRatePointsProcessingHandler();
}
