/*
 * Edits or displays one player's details in a modal dialog, either bound to a device's player
 * assignment or standing alone. The device-based constructor copies the assigned player's data and
 * follows later changes through PlayerDataChanged until BeforeClose unsubscribes. The other two
 * constructors copy from a player contract or from another instance and keep no device. Picking a
 * player from the shared static Players list copies its fields, but its phone number is held back
 * and applied only on close. Closing with a positive dialog result fails validation when the
 * nickname is blank, and the outcome is left in EditPlayerResult.
 */
using ObreFen.Common;
using ObreFen.Service;

using DotNetKit.Windows.Controls;

using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ObreFen.WPF
{
    public class PlayerClippedViewModel : BaseModalViewModel
    {
        #region Properties and Fields

        private readonly IObreFenService _service;
        private readonly IPlayerAssignedDevice _playerAssignedDevice;
        private bool _isMobilePlayer;
        private string _phoneNumber;
        /// <summary>
        /// Phone number of the last player picked through SelectedPlayer. It starts empty and is
        /// cleared again by ResetPlayer.
        /// </summary>
        private string _selectedPhoneNumber = "";
        private string _nickName;
        private string _name;
        private IList<string> _playerImages;
        private string _imagePath;
        private int? _playerDbId;
        /// <summary>
        /// Static, so the player list is shared by every instance and replaced through
        /// UpdatePlayersCache.
        /// </summary>
        public static IPlayerDataContract[] Players { get; set; }

        private IPlayerDataContract _selectedPlayer;

        public RelayCommand ResetPlayerCommand { get; set; }
        #endregion

        public PlayerClippedViewModel(IObreFenService service, IPlayerAssignedDevice playerAssignedDevice)
        {
            _service = service;
            _playerAssignedDevice = playerAssignedDevice;

            if (_playerAssignedDevice != null)
            {
                PlayerDbId = _playerAssignedDevice.Player.PlayerDbId;
                Name = _playerAssignedDevice.Player.PlayerName;
                PhoneNumber = _playerAssignedDevice.Player.PlayerPhoneNumber;
                NickName = _playerAssignedDevice.Player.PlayerNickName;
                ImagePath = _playerAssignedDevice.Player.PlayerImagePath;
                IsMobilePlayer = _playerAssignedDevice.HasAssignmentToMobilePlayer;
                _playerAssignedDevice.PlayerDataChanged += OnPlayerDataChanged;
            }
            ResetPlayerCommand = new RelayCommand(ResetPlayer);
        }

        /// <summary>
        /// No device is kept, so ResetPlayer clears the fields locally and BeforeClose skips the
        /// phone-number step.
        /// </summary>
        public PlayerClippedViewModel(IObreFenService service, IPlayerDataContract playerContract)
        {
            _service = service;

            if (playerContract != null)
            {
                PlayerDbId = playerContract.Id;
                Name = playerContract.Name;
                PhoneNumber = playerContract.PhoneNumber;
                NickName = playerContract.NickName;
                ImagePath = playerContract.ImagePath;
            }

            ResetPlayerCommand = new RelayCommand(ResetPlayer);
        }

        public PlayerClippedViewModel(IObreFenService service, PlayerClippedViewModel playerContract)
        {
            _service = service;

            if (playerContract != null)
            {
                PlayerDbId = playerContract.PlayerDbId;
                Name = playerContract.Name;
                PhoneNumber = playerContract.PhoneNumber;
                NickName = playerContract.NickName;
                ImagePath = playerContract.ImagePath;
            }

            ResetPlayerCommand = new RelayCommand(ResetPlayer);
        }

        public void UpdatePlayersCache(IPlayerDataContract[] cachedPlayers)
        {
            Players = cachedPlayers;
        }

        #region IEditPlayerDialogViewModel

        public IResult EditPlayerResult { get; private set; }

        /// <summary>
        /// Starts from success. With a device, it first unsubscribes so the device no longer
        /// updates this instance, and it copies the held-back phone number only when a player was
        /// picked and PlayerDbId is set. A blank or whitespace nickname turns the result into a
        /// failure only when DialogResult is true, so cancelling always reports success.
        /// </summary>
        protected override void BeforeClose(object commandParameter)
        {
            EditPlayerResult = Result.GenerateSuccess();
            if (_playerAssignedDevice != null)
            {
                _playerAssignedDevice.PlayerDataChanged -= OnPlayerDataChanged;
                if (PlayerDbId != null && _selectedPlayer != null)
                {
                    PhoneNumber = _selectedPhoneNumber;
                }
            }
            if (DialogResult)
            {
                if (string.IsNullOrWhiteSpace(NickName))
                {
                    EditPlayerResult = Result.GenerateFail(LocalizationHelper.GetMessageByKey("EditPlayerValidation"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Mirrors every shown field from the new assignment. Only the device-based constructor
        /// subscribes this handler, so _playerAssignedDevice is set whenever it runs.
        /// </summary>
        private void OnPlayerDataChanged(IPlayerAssignment assignment)
        {
            PlayerDbId = assignment.PlayerDbId;
            Name = assignment.PlayerName;
            PhoneNumber = assignment.PlayerPhoneNumber;
            NickName = assignment.PlayerNickName;
            ImagePath = assignment.PlayerImagePath;
            IsMobilePlayer = _playerAssignedDevice.HasAssignmentToMobilePlayer;
        }



        public bool IsMobilePlayer { get => _isMobilePlayer; private set => SetField(ref _isMobilePlayer, value); }
        public string PhoneNumber { get => _phoneNumber; set => SetField(ref _phoneNumber, value); }
        public string NickName { get => _nickName; set => SetField(ref _nickName, value); }
        public string Name { get => _name; set => SetField(ref _name, value); }

        /// <summary>
        /// Loaded on first read and then kept for the life of this instance.
        /// </summary>
        public IList<string> PlayerImages => _playerImages ?? (_playerImages = PlayerAvatarHelper.Instance.GetAvatarsAvailableList());

        public string ImagePath { get => _imagePath; set => SetField(ref _imagePath, value); }
        public int? PlayerDbId { get => _playerDbId; set => SetField(ref _playerDbId, value); }
        /// <summary>
        /// Copies the picked player's fields except the phone number, which goes to
        /// _selectedPhoneNumber. Setting the selection to null leaves the fields as they are.
        /// </summary>
        public IPlayerDataContract SelectedPlayer
        {
            get { return _selectedPlayer; }
            set
            {
                SetField(ref _selectedPlayer, value);
                if (value != null)
                {
                    NickName = value.NickName;
                    Name = value.Name;
                    ImagePath = value.ImagePath;
                    PlayerDbId = value.Id;
                    _selectedPhoneNumber = value.PhoneNumber;
                }
            }
        }

        /// <summary>
        /// With a device, the reset is delegated to it and this instance's fields are not changed
        /// here. Without one, the fields are cleared locally, with a random nickname, the default
        /// avatar and IsMobilePlayer set to false.
        /// </summary>
        public void ResetPlayer(object obj = null)
        {
            _selectedPhoneNumber = "";
            if (_playerAssignedDevice != null)
            {
                _playerAssignedDevice.ResetPlayerAssignment(true);
                _playerAssignedDevice.Player.SetRandomNickName();
            }
            else
            {
                PlayerDbId = null;
                Name = "";
                PhoneNumber = "";
                NickName = RandomPlayerNameProvider.Instance.GetPlayerName();
                ImagePath = PlayerAvatarHelper.Instance.DefaultAvatarPath;
                IsMobilePlayer = false;
            }
        }

        /// <summary>
        /// Escape cancels and Return confirms; any other key is ignored.
        /// </summary>
        public override void KeyPressed(Key pressed)
        {
            if (pressed == Key.Escape)
            {
                CancelCommand.Execute(this);
            }

            if (pressed == Key.Return)
            {
                OkCommand.Execute(this);
            }
        }

        public static CustomAutoCompleteComboBoxSetting PlayersAutoCompleteComboBoxSettings { get; set; } =
            new CustomAutoCompleteComboBoxSetting();

        /// <summary>
        /// Auto-complete settings that suggest players by phone number, with no cap on the number
        /// of suggestions.
        /// </summary>
        public class CustomAutoCompleteComboBoxSetting : AutoCompleteComboBoxSetting
        {
            #region Properties

            public override int MaxSuggestionCount => int.MaxValue;

            #endregion

            /// <summary>
            /// Ignores stringFromItem and tests the phone number with a case-insensitive substring
            /// match, so the query "12" matches "0123". A null item, or a player with a null or
            /// empty number, never matches.
            /// </summary>
            public override Predicate<object> GetFilter(string query, Func<object, string> stringFromItem)
            {
                return item =>
                {
                    var text = ((IPlayerDataContract)item)?.PhoneNumber;
                    if (String.IsNullOrEmpty(text)) return false;
                    return text.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0;
                };
            }
        }
    }
}
