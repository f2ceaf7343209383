/*
 * Exposes a WeaponData entity as a contract. Identity and text fields are read from the entity on
 * each access. The recommended role and the parameter list are built once, in the constructor.
 * Parameters are built the same way as for scenarios, but eagerly.
 */
namespace ObreFen.Service
{
	using System.Collections.Generic;
	using System.Linq;

	using ObreFen.Common;
	using ObreFen.Data;
	using ObreFen.Data.Database.Enities;
	using ObreFen.Server.Parameters;

	public class WeaponDataContract : IWeaponDataContract
	{
		private readonly WeaponData _weapon;
		private List<IParameterContractBase> _parameters;

		public WeaponDataContract(WeaponData weapon, string localizationCode, FileLog log)
		{
			_weapon = weapon;
			// RecommendedRole stays null when the weapon has no recommended role.
			if (_weapon.RecommendedRole != null)
			{
				// This role contract is built with the localization code and log instead of an
				// owning scenario.
				RecommendedRole = new PlayerRoleDataContract(_weapon.RecommendedRole, localizationCode, log);
			}

			// Parameters are built here rather than on demand, so any failure while converting
			// them happens during construction.
			_parameters = GetParametersContracts();
		}

		#region Implementation of IWeaponDataContract

		public WeaponType WeaponType
		{
			get
			{
				// The stored value is cast directly to the WeaponType enum.
				return (WeaponType)_weapon.WeaponType;
			}
		}

		public IPlayerRoleDataContract RecommendedRole { get; private set; }

		#endregion

		#region Implementation of IScenarioDataContractBase

		public string Code
		{
			get
			{
				return _weapon.Code;
			}
		}

		public string DisplayName
		{
			get
			{
				return _weapon.DisplayName;
			}
		}

		public string Description
		{
			get
			{
				return _weapon.Description;
			}
		}

		public bool IsSystem
		{
			get
			{
				return _weapon.IsSystem;
			}
		}

		#endregion

		#region Implementation of IDbDataContract

		public int Id
		{
			get
			{
				return _weapon.Id;
			}
		}

		#endregion

		#region Implementation of IScenarioDataContract

		public IEnumerable<IParameterContractBase> Parameters
		{
			get
			{
				return _parameters;
			}
		}

		/// <summary>
		/// Returns the first parameter whose type, cast to uint, equals the identity, or null when
		/// none matches.
		/// </summary>
		public IParameterContractBase this[uint identity]
		{
			get
			{
				return Parameters.FirstOrDefault(x => (uint)x.ParameterType == identity);
			}
		}

		#endregion

		private List<IParameterContractBase> GetParametersContracts()
		{
			return _weapon.Parameters.Select(x =>
			{
				// Each parameter gets Undefined group container and device type, and its stored
				// value is applied using the value's full length.
				var par=ParameterBase.CreateParameter(new DbParameterTypeDescription(x), 0, ParametersIdentity.ParametersGroupContainerType.Undefined, DeviceType.Undefined);
				par.SetValue(x.Value,x.Value.Length);
				return (IParameterContractBase)par;
			}).ToList();

		}
	}
}
