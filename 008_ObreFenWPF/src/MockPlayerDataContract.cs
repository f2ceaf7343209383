/*
 * Holds a player profile that can be copied from another IPlayerDataContract or generated at
 * random for tests. Copying overwrites every stored field except ImagePath, and Age is recomputed
 * from BirthDate on each read.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;

namespace ObreFen.WPF
{
    public class MockPlayerDataContract : IPlayerDataContract
    {
        /// <summary>
        /// A null contract leaves every field at its default.
        /// </summary>
        public MockPlayerDataContract(IPlayerDataContract contract)
        {
            UpdateFromContract(contract);
        }
        public MockPlayerDataContract(
            int id,
            string name, 
            string nickName,
            string phoneNumber, 
            string email, 
            DateTime birthDate, 
            int gender, 
            string city,
            DateTime lastVisitDate,
            string address,
            string passport)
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
            Address = address;
            Passport = passport;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string ImagePath { get; set; }
        public DateTime BirthDate { get; set; }
        public int Gender { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Derived on every read, so it follows later BirthDate changes.
        /// </summary>
        public int Age
        {
            get
            {
                return BirthDate.GetAge();
            }
        }
        public DateTime LastVisitDate { get; set; }
        public string Address { get; set; }
        public string Passport { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// The id comes from the caller, so uniqueness is up to the caller.
        /// </summary>
        public static IPlayerDataContract CreateRandom(int id)
        {
            // The email is built from this generated name, so the name and email agree.
            var name = RandomProvider.GetNameAndLastName();
            return new MockPlayerDataContract(
                id,
                name,
                RandomProvider.GetNickName(),
                RandomProvider.GetPhoneNumber(),
                RandomProvider.GetEmail(name),
                RandomProvider.GetDateTime(DateTime.Now.AddYears(-30), DateTime.Now.AddYears(-10)),
                RandomProvider.GetInt(1, 3),
                RandomProvider.GetCity(),
                RandomProvider.GetDateTime(DateTime.Now.AddDays(-7), DateTime.Now),
                RandomProvider.GetAddress(),
                "0123456789 выдан УФМС г. Смоленска 01.01.2000 г.");
        }

        public void UpdateFromContract(IPlayerDataContract contract)
        {
            // A null contract leaves the current values untouched.
            if (contract == null)
            {
                return;
            }
            // ImagePath is not copied, so it keeps whatever value it already had.
            Id = contract.Id;
            Name = contract.Name;
            NickName = contract.NickName;
            PhoneNumber = contract.PhoneNumber;
            Email = contract.Email;
            BirthDate = contract.BirthDate;
            Gender = contract.Gender;
            City = contract.City;
            LastVisitDate = contract.LastVisitDate;
            Address = contract.Address;
            Passport = contract.Passport;
        }
    }
}
