/*
 * Immutable snapshot of one device's game state: address, team, health, lives, armor and
 * ammunition, all set once in the constructor, which also derives two lives flags from the life
 * counts.
 */
#region

using System;
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Common.Extensions;

#endregion

namespace ObreFen.Server
{
  public class DeviceCurrentStateData : IDeviceCurrentStateData, IEquatable<IDeviceCurrentStateData>
  {
    #region .ctor

    public DeviceCurrentStateData(
      PhysicalAddress deviceId,
      TeamValue currentTeam,
      ushort startHP,
      ushort currentHP,
      byte currentLivesCount,
      ushort currentArmor,
      ushort currentBulletsCount, int maxLivesCount)
    {
      DeviceId = deviceId;
      CurrentTeam = currentTeam;
      StartHP = startHP;
      CurrentHP = currentHP;
      CurrentLivesCount = currentLivesCount;
      CurrentArmor = currentArmor;
      CurrentBulletsCount = currentBulletsCount;
      MaxLivesCount = maxLivesCount;
      // A maximum of zero means lives are unlimited, so maxLivesCount 0 gives InfiniteLives true
      // whatever currentLivesCount is.
      InfiniteLives = maxLivesCount == 0;
      // Out of lives only when lives are limited and the count is zero: max 5 with current 0 gives
      // true, while max 0 with current 0 gives false.
      NoLivesLeft = !InfiniteLives && currentLivesCount == 0;
    }

    #endregion

    #region Properties

    public PhysicalAddress DeviceId { get; }
     public TeamValue CurrentTeam { get; }
     public ushort StartHP { get; }
     public ushort CurrentHP { get; }
     public byte CurrentLivesCount { get; }
     public int MaxLivesCount { get; }
     public ushort CurrentArmor { get; }
     public ushort CurrentBulletsCount { get; }
     public bool NoLivesLeft { get; }
     public bool InfiniteLives { get; }

    #endregion

    #region Methods

    public static IDeviceCurrentStateData Empty()
    {
      // Placeholder with no address, no team and every count zero; because maxLivesCount is 0 it
      // reports infinite lives and NoLivesLeft false.
      return new DeviceCurrentStateData(PhysicalAddress.None, TeamValue.None, 0, 0, 0, 0, 0,0);
    }

     public bool Equals(IDeviceCurrentStateData other)
     {
       // Only address, team, current HP, bullets and lives are compared, so two snapshots
       // differing just in StartHP, armor or MaxLivesCount count as equal.
       return object.Equals(DeviceId, other.DeviceId) && CurrentTeam == other.CurrentTeam && CurrentHP == other.CurrentHP && CurrentBulletsCount == other.CurrentBulletsCount && CurrentLivesCount == other.CurrentLivesCount;
     }

     #endregion
  }
}
