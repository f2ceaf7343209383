/*
 * A player as the client base and the tournament dialogs edit it: a copy of a stored player (or a
 * new one with a random nickname), with the caption of the dialog that edits it. Confirming the
 * dialog records in EditPlayerResult whether the player may be saved; the caller saves it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Service;

namespace ObreFen.WPF
{
    /// <summary>
    /// Holds its own copy of the player's fields. Edits change only this object, not the contract
    /// it was built from.
    /// </summary>
    public class PlayerViewModel : BaseModalViewModel, IPlayerDataContract
    {
        private string _name;
        private string _nickName;
        private string _phoneNumber;
        private string _email;
        private string _imagePath;
        private DateTime _birthDate;
        private GenderType _playerGender;
        private string _city;
        private string _address;
        private string _passport;

        public PlayerViewModel(IObreFenService service, IPlayerDataContract source = null)
        {
            // Starts as a failure with an empty message, so the result stays a failure unless the
            // dialog is closed confirmed with a usable nickname.
            EditPlayerResult = Result.GenerateFail(string.Empty);
            // A new player gets a random nickname and the default avatar. Id, BirthDate and
            // LastVisitDate keep their defaults, so Age reads 0.
            if (source == null)
            {
                _nickName = RandomPlayerNameProvider.Instance.GetPlayerName();
                _imagePath = PlayerAvatarHelper.Instance.DefaultAvatarPath;
                return;
            }
            Id = source.Id;
            _name = source.Name;
            _nickName = source.NickName;
            _phoneNumber = source.PhoneNumber;
            _email = source.Email;
            _imagePath = source.ImagePath;
            _birthDate = source.BirthDate;
            // The contract carries the gender as an int, which is cast straight to GenderType
            // here. Gender turns it back into an int for the contract.
            _playerGender = (GenderType)source.Gender;
            _city = source.City;
            _address = source.Address;
            _passport = source.Passport;
            LastVisitDate = source.LastVisitDate;
        }

        public int Id { get; }
        public string Name { get => _name; set => SetField(ref _name, value); }
        public string NickName { get => _nickName; set => SetField(ref _nickName, value); }
        public string PhoneNumber { get => _phoneNumber; set => SetField(ref _phoneNumber, value); }
        public string Email { get => _email; set => SetField(ref _email, value); }
        public string ImagePath { get => _imagePath; set => SetField(ref _imagePath, value); }
        /// <summary>
        /// Also names Age, which is derived from BirthDate, so the age display refreshes with it.
        /// </summary>
        public DateTime BirthDate { get => _birthDate; set => SetField(ref _birthDate, value, nameof(BirthDate), nameof(Age)); }
        public GenderType PlayerGender { get => _playerGender; set => SetField(ref _playerGender, value); }
        public int Gender => (int)PlayerGender;
        public string City { get => _city; set => SetField(ref _city, value); }
        public string Address { get => _address; set => SetField(ref _address, value); }
        public string Passport { get => _passport; set => SetField(ref _passport, value); }
        public DateTime LastVisitDate { get; }
        /// <summary>
        /// The default DateTime means no birth date was entered and gives an age of 0. Any other
        /// date goes through GetAge.
        /// </summary>
        public int Age => BirthDate == default ? 0 : BirthDate.GetAge();

        /// <summary>
        /// The avatar helper is asked for the list on every read.
        /// </summary>
        public IList<string> PlayerImages => PlayerAvatarHelper.Instance.GetAvatarsAvailableList();
        public IEnumerable<GenderType> Genders => Enum.GetValues<GenderType>();

        public string EditPlayerDialogTitle { get; set; }
        public string EditPlayerDialogOkButtonCaption { get; set; }
        public IResult EditPlayerResult { get; private set; }

        /// <summary>
        /// Only a confirmed close is validated. A blank or whitespace-only nickname fails with the
        /// localized EditPlayerValidation message, anything else succeeds, and no other field is
        /// checked. Closing without confirming leaves the earlier result in place.
        /// </summary>
        protected override void BeforeClose(object commandParameter)
        {
            if (DialogResult)
            {
                EditPlayerResult = string.IsNullOrWhiteSpace(NickName)
                    ? Result.GenerateFail(LocalizationHelper.GetMessageByKey("EditPlayerValidation"))
                    : Result.GenerateSuccess();
            }
        }

        /// <summary>
        /// Escape cancels through CancelCommand, passing this view model as the parameter. Other
        /// keys are ignored.
        /// </summary>
        public override void KeyPressed(Key pressed)
        {
            if (pressed == Key.Escape)
            {
                CancelCommand.Execute(this);
            }
        }
    }
}
