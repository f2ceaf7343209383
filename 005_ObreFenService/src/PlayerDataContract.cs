/*
 * Wraps a stored player record as a read-only contract. Most fields pass straight through, while
 * age, avatar path and display label are computed on each read.
 */
using System;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using ObreFen.Common.Extensions;
using ObreFen.Data;
using ObreFen.Data.Database.LiteDb;

namespace ObreFen.Service
{
    public class PlayerDataContract : IPlayerDataContract
    {
        private readonly PlayerData _player;

        public PlayerDataContract(PlayerData player)
        {
            _player = player;
        }

        public string Name => _player.Name;
        public string NickName => _player.NickName;
        public string PhoneNumber => _player.PhoneNumber;
        public string Email => _player.Email;
        /// <summary>
        /// The avatar path is not stored here; it is resolved through PlayerAvatarHelper every time
        /// it is read.
        /// </summary>
        public string ImagePath => PlayerAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_player.ImagePath);
        public DateTime BirthDate => _player.BirthDate;
        public int Gender => _player.Gender;
        public string City => _player.City;
        public DateTime LastVisitDate => _player.LastVisitDate;
        public int Id => _player.Id;
        /// <summary>
        /// Recomputed from BirthDate on each access, so it stays current without re-reading the
        /// record.
        /// </summary>
        public int Age => BirthDate.GetAge();

        public string DisplayName => ToString();

        public string Address => _player.Address;
        public string Passport => _player.Passport;

        /// <summary>
        /// Concatenates phone, nickname and name; for example "555", "Ace" and "Ann" give "555
        /// Ace(Ann)". A null part contributes an empty string.
        /// </summary>
        public override string ToString()
        {
            return PhoneNumber + " " + NickName + "(" + Name + ")";
        }
    }
}
