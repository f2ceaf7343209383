/*
 * Binds a player to a slot, optionally backed by a stored record and a connected mobile device,
 * and copies the record's fields into read-only properties. Updates and nickname requests from the
 * device are saved to the record when one exists, and each change raises PlayerDataChanged;
 * without a record the properties take the passed values.
 */
#region Imports

using ObreFen.Common;
using ObreFen.Common.Enums;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using System;
using System.Windows;

#endregion

namespace ObreFen.Server
{
  public class PlayerAssignment : IPlayerAssignment
  {
    #region .ctor

    //One instance per assigned player
    private PlayerData _dbPlayer;
    private MobileDevice _mobilePlayer;

    /// <summary>
    /// Subscribes to the device's nickname requests, so mobilePlayer must not be null; a given
    /// record gets its last visit time stamped and saved before its fields are copied.
    /// </summary>
    internal PlayerAssignment(PlayerData dbPlayer, MobileDevice mobilePlayer)
    {
      _dbPlayer = dbPlayer;
      _mobilePlayer = mobilePlayer;

      mobilePlayer.ChangePlayerNameRequestReceived += OnMobilePlayerChangePlayerNameRequestReceived;

      if (_dbPlayer != null)
      {
        _dbPlayer.LastVisitDate = DateTime.UtcNow;
        BaseModel<PlayerData>.Update(_dbPlayer);
        PlayerDbId = _dbPlayer.Id;
        PlayerName = _dbPlayer.Name;
        PlayerNickName = _dbPlayer.NickName;
        PlayerPhoneNumber = _dbPlayer.PhoneNumber;
        PlayerImagePath = PlayerAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_dbPlayer.ImagePath);
      }

    }

    /// <summary>
    /// Saves the nickname requested by the device to the record, then updates the property and
    /// notifies listeners.
    /// </summary>
    private void OnMobilePlayerChangePlayerNameRequestReceived(string nickName)
    {
      _dbPlayer.NickName = nickName;
      BaseModel<PlayerData>.Update(_dbPlayer);

      PlayerNickName = nickName;
      PlayerDataChanged?.Invoke();
    }

    /// <summary>
    /// Record-only assignment: AssignedToMobilePlayer is false and the stored last visit time is
    /// not touched.
    /// </summary>
    public PlayerAssignment(PlayerData dbPlayer)
    {
      _dbPlayer = dbPlayer;

      if (_dbPlayer != null)
      {
        PlayerDbId = _dbPlayer.Id;
        PlayerName = _dbPlayer.Name;
        PlayerNickName = _dbPlayer.NickName;
        PlayerPhoneNumber = _dbPlayer.PhoneNumber;
        PlayerImagePath = PlayerAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_dbPlayer.ImagePath);
      }
    }

    #endregion

    #region Properties

    internal MobileDevice MobilePlayer => _mobilePlayer;

    public event Action PlayerDataChanged;

    public int? PlayerDbId { get; private set; }
    public string PlayerName { get; private set; }
    public string PlayerNickName { get; private set; }
    public string PlayerPhoneNumber { get; private set; }

    /// <summary>
    /// Default avatar until a record or update supplies a path, which is made absolute or replaced
    /// by the default.
    /// </summary>
    public string PlayerImagePath { get; private set; } = PlayerAvatarHelper.Instance.DefaultAvatarPath;

    public bool AssignedToMobilePlayer => _mobilePlayer != null;

    #endregion

    #region Methods

    public void UpdatePlayerData(string fullName, string imagePath, DateTime? lastVisitDate)
    {
      if (_dbPlayer != null)
      {
        _dbPlayer.Name = fullName;

        _dbPlayer.ImagePath = imagePath;

        _dbPlayer.LastVisitDate = lastVisitDate ?? DateTime.UtcNow;

        BaseModel<PlayerData>.Update(_dbPlayer);
      }


      // With a record the saved name is read back; without one the argument is used directly.
      PlayerName = _dbPlayer?.Name ?? fullName;

      PlayerImagePath = PlayerAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_dbPlayer?.ImagePath ?? imagePath);

      PlayerDataChanged?.Invoke();
    }

    public void UpdatePlayerData(string fullName, string nickName, string phoneNumber, string imagePath, DateTime? lastVisitDate)
    {
      if (_dbPlayer != null)
      {
        // While a device is attached, the record's nickname and phone number are kept as they are.
        if (_mobilePlayer == null)
        {
          _dbPlayer.NickName = nickName;

          _dbPlayer.PhoneNumber = phoneNumber;
        }

        _dbPlayer.Name = fullName;

        _dbPlayer.ImagePath = imagePath;

        _dbPlayer.LastVisitDate = lastVisitDate ?? DateTime.UtcNow;

        BaseModel<PlayerData>.Update(_dbPlayer);
      }


      // Becomes null when there is no record.
      PlayerDbId = _dbPlayer?.Id ;

      PlayerName = _dbPlayer?.Name ?? fullName;

      PlayerNickName = _dbPlayer?.NickName ?? nickName;

      PlayerPhoneNumber = _dbPlayer?.PhoneNumber ?? phoneNumber;

      PlayerImagePath = PlayerAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_dbPlayer?.ImagePath ?? imagePath);

      PlayerDataChanged?.Invoke();
    }

    /// <summary>
    /// Changes the nickname in memory only; unlike a device request, nothing is saved to the
    /// record.
    /// </summary>
    public void SetRandomNickName()
    {
      PlayerNickName = GetRandomNickName();

      PlayerDataChanged?.Invoke();
    }

    public void SetNickName(string nickName)
    {
      PlayerNickName = nickName;

      PlayerDataChanged?.Invoke();
    }

    public static string GetRandomNickName()
    {
      return RandomPlayerNameProvider.Instance.GetPlayerName();
    }

    public void CleanSubscriptions()
    {
      // Removes every PlayerDataChanged handler so listeners stop receiving updates from this
      // assignment.
      PlayerDataChanged = null;
    }

    #endregion

  }
}
