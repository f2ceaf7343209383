namespace ObreFen.Data.Database.Enities
{
    public class UserData : BaseModel<UserData>
    {
        public string Login { get; set; }
        public string PasswordHash { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Stored inside the user, so a user read without Include still carries its role's name.
        /// </summary>
        public UserRoleData Role { get; set; }
    }
}
