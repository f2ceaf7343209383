/*
 * Player assignment mock whose nickname setters store the value first and then raise
 * PlayerDataChanged, so handlers read the new nickname. The UpdatePlayerData overloads ignore
 * their arguments.
 */
using ObreFen.Common;
using System;

namespace ObreFen.WPF
{
    public class MockPlayerAssignment : IPlayerAssignment
    {
        /// <summary>
        /// Creates a new instance on each access, so changes made to one Empty result are not seen
        /// through another.
        /// </summary>
        public static IPlayerAssignment Empty => new MockPlayerAssignment();

        public int? PlayerDbId { get; set; }

        public string PlayerNickName { get; set; }

        public string PlayerName { get; set; }

        public event Action PlayerDataChanged;

        public string PlayerPhoneNumber { get; set; }

        public void SetRandomNickName()
        {
            PlayerNickName = RandomProvider.GetNickName();
            PlayerDataChanged?.Invoke();
        }

        public void SetNickName(string nickname)
        {
            PlayerNickName = nickname;
            PlayerDataChanged?.Invoke();
        }

        public bool AssignedToMobilePlayer { get; set; }

        public string PlayerImagePath => null;

        /// <summary>
        /// Both overloads leave every property unchanged and raise no event.
        /// </summary>
        public void UpdatePlayerData(string fullName, string imagePath, DateTime? lastVisitDate) { }

        public void UpdatePlayerData(string fullName, string nickName, string phoneNumber, string imagePath,
            DateTime? lastVisitDate) { }
    }
}
