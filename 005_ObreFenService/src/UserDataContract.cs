/*
 * Exposes a UserData entity as a contract. Login, password hash, phone number and Id are read
 * through on each access, while the role is wrapped once at construction.
 */
namespace ObreFen.Service
{
	using ObreFen.Common;
	using ObreFen.Data.Database.Enities;

	public class UserDataContract : IUserDataContract
	{
		private readonly UserData _user;

		public UserDataContract(UserData user)
		{
			_user = user;
			// The role contract is built eagerly from the entity's Role.
			UserRole = new UserRoleDataContract(_user.Role);
		}

		#region Implementation of IUserDataContract

		public string Login
		{
			get
			{
				return _user.Login;
			}
		}

		public string PasswordHash
		{
			get
			{
				return _user.PasswordHash;
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _user.PhoneNumber;
			}
		}

		public IUserRoleDataContract UserRole { get; private set; }

		#endregion
		#region Implementation of IDbDataContract

		public int Id
		{
			get
			{
				return _user.Id;
			}
		}
		#endregion
	}
}
