/*
 * Player data from a contract, wrapped in a view model so it can be shown and selected in the UI.
 * The contract constructor copies every field into the full constructor, which assigns each one
 * through its property. IsSelected is not part of the contract and holds only UI state.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class TournamentPlayerViewModel : BaseViewModel, IPlayerDataContract
    {
        private string _name;
        private string _nickName;
        private string _phoneNumber;
        private string _email;
        private DateTime _birthDate;
        private int _gender;
        private string _city;
        private DateTime _lastVisitDate;
        private int _age;
        private string _address;
        private string _passport;
        private bool _isSelected;

        /// <summary>
        /// The contract is read field by field, so a null contract fails before any value is
        /// stored.
        /// </summary>
        public TournamentPlayerViewModel(IPlayerDataContract contract) : this(contract.Id, contract.Name,
            contract.NickName, contract.PhoneNumber, contract.Email, contract.BirthDate, contract.Gender,
            contract.City, contract.LastVisitDate, contract.Age, contract.Address, contract.Passport, contract.ImagePath)
        {

        }
        /// <summary>
        /// Each value goes through its property setter, so the fields and properties start out
        /// identical.
        /// </summary>
        public TournamentPlayerViewModel(int id, string name, string nickName, string phoneNumber, string email,
            DateTime birthDate, int gender, string city, DateTime lastVisitDate, int age, string address,
            string passport, string imagePath)
        {
            Id = id;
            Name = name;
            NickName = nickName;
            PhoneNumber = phoneNumber;
            Email = email;
            BirthDate = birthDate;
            Gender = gender;
            City = city;
            LastVisitDate = lastVisitDate;
            Age = age;
            Address = address;
            Passport = passport;
            ImagePath = imagePath;
        }

        /// <summary>
        /// Read-only and set only in the constructor, so a player keeps the same Id for its
        /// lifetime.
        /// </summary>
        public int Id { get; }

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public string NickName
        {
            get => _nickName;
            set => SetField(ref _nickName, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetField(ref _phoneNumber, value);
        }

        public string Email
        {
            get => _email;
            set => SetField(ref _email, value);
        }

        /// <summary>
        /// An auto-property, so unlike the others its changes do not go through SetField.
        /// </summary>
        public string ImagePath { get; set; }

        public DateTime BirthDate
        {
            get => _birthDate;
            set => SetField(ref _birthDate, value);
        }

        public int Gender
        {
            get => _gender;
            set => SetField(ref _gender, value);
        }

        public string City
        {
            get => _city;
            set => SetField(ref _city, value);
        }

        public DateTime LastVisitDate
        {
            get => _lastVisitDate;
            set => SetField(ref _lastVisitDate, value);
        }

        /// <summary>
        /// Stored as given and not derived from BirthDate, so the two can disagree.
        /// </summary>
        public int Age
        {
            get => _age;
            set => SetField(ref _age, value);
        }

        public string Address
        {
            get => _address;
            set => SetField(ref _address, value);
        }

        public string Passport
        {
            get => _passport;
            set => SetField(ref _passport, value);
        }

        /// <summary>
        /// Not copied from or to the contract; it defaults to false.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }
}
