/*
 * Holds a user record with login, password hash, phone number, role and id. CreateRandom fills in
 * fixed login and contact text, picks a role from MockUserRoleDataContract.CurrentRoles through
 * RandomProvider, and numbers users from a static counter starting at 1.
 */
namespace ObreFen.WPF
{
    using ObreFen.Common;

    public class MockUserDataContract: IUserDataContract
    {
        public MockUserDataContract(string login, string passwordHash, string phoneNumber, IUserRoleDataContract userRole, int id)
        {
            Login = login;
            PasswordHash = passwordHash;
            PhoneNumber = phoneNumber;
            UserRole = userRole;
            Id = id;
        }

        private static int _counter = 1;

        public string Login { get; }
        public string PasswordHash { get; }
        public string PhoneNumber { get; }
        public IUserRoleDataContract UserRole { get; }
        public int Id { get; }

        public static IUserDataContract CreateRandom()
        {
            return new MockUserDataContract("Administrator", "PASSWORD_HASH_PLACEHOLDER", "80000000000",
                RandomProvider.GetRandomItemFromList(MockUserRoleDataContract.CurrentRoles), _counter++);
        }
    }
}
