/*
 * Exposes a UserRoleData entity's name and Id as a contract.
 */
namespace ObreFen.Service
{
	using ObreFen.Common;
	using ObreFen.Data.Database.Enities;

	public class UserRoleDataContract : IUserRoleDataContract
	{
		private readonly UserRoleData _userRole;

		public UserRoleDataContract(UserRoleData userRole)
		{
			_userRole = userRole;
		}

		#region Implementation of IUserRoleDataContract

		public string RoleName
		{
			get
			{
				return _userRole.RoleName;
			}
		}

		#endregion
		#region Implementation of IDbDataContract

		public int Id
		{
			get { return _userRole.Id; }
		}
		#endregion

		/// <summary>
		/// Makes the role display as its name wherever it is turned into a string.
		/// </summary>
		public override string ToString()
		{
			return RoleName;
		}

	}
}
