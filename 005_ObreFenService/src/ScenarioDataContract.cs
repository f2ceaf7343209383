/*
 * Wraps a ScenarioData entity and its localization in a read-only contract. Code, Id, flags,
 * update time and ShuffleSounds are read from the entity on every access. The image path and the
 * localized texts are captured once in the constructor. Parameters and roles are built on first
 * read and then cached, so changes made later to the entity's collections do not show up in an
 * instance that has already built them.
 */
namespace ObreFen.Service
{
	using System.Collections.Generic;
	using System.Linq;

	using ObreFen.Common;
	using ObreFen.Data;
	using ObreFen.Data.Database.Enities;
	using ObreFen.Server.Parameters;

	public class ScenarioDataContract : IScenarioDataContract
	{
		private readonly ScenarioData _scenarioData;
		private readonly FileLog _log;
		/// <summary>
		/// Stays null until Parameters is first read, then keeps the built list for the life of the
		/// object.
		/// </summary>
		private List<IParameterContractBase> _parameters;

		public List<IPlayerRoleDataContract> _roles;

		/// <summary>
		/// Only CreateTest uses this constructor; it leaves _scenarioData and _log unset, so only
		/// DisplayName and ImagePath have values on such an instance.
		/// </summary>
		private ScenarioDataContract()
		{

		}

		public ScenarioDataContract(ScenarioData scenario, ScenarioLocalizationData localization, FileLog log)
		{
			_scenarioData = scenario;
			_log = log;
			// ImagePath holds whatever the avatar helper returns for the stored path, its absolute
			// form or a default, not the raw entity value.
			ImagePath = ScenarioAvatarHelper.Instance.ToAbsoluteOrDefaultPath(_scenarioData.ImagePath);
			DisplayName = localization.DisplayName;
			Description = localization.Description;
			LocalizationCode = localization.LocalizationCode;
		}

		#region Implementation of IScenarioDataContract

		public string ImagePath { get; private set; }

		public bool IsReadOnly
		{
			get
			{
				return _scenarioData.IsReadOnly;
			}
		}

		#endregion

		#region Implementation of IScenarioDataContractBase

		public string Code
		{
			get
			{
				return _scenarioData.Code;
			}
		}

		public string DisplayName { get; private set; }

		public string Description { get; private set; }

		public bool IsSystem
		{
			get
			{
				return _scenarioData.IsSystem;
			}
		}

		public System.DateTime UpdatedAt => _scenarioData.UpdateDatetime;

		public bool ShuffleSounds => _scenarioData.ShuffleSounds;
		#endregion
		#region Implementation of IDbDataContract

		public int Id
		{
			get
			{
				return _scenarioData.Id;
			}
		}

		#endregion

		#region Implementation of ILocalizedScenarioDataContract

		public string LocalizationCode { get; private set; }

		#endregion

		#region Implementation of IScenarioDataContract

		public IEnumerable<IParameterContractBase> Parameters
		{
			get
			{
				if (_parameters == null)
				{
					_parameters = GetParametersContracts();
				}

				return _parameters;
			}
		}

		/// <summary>
		/// Linear search of Parameters, comparing each ParameterType cast to uint; returns null
		/// when nothing matches and the first match when several share a type.
		/// </summary>
		public IParameterContractBase this[uint identity]
		{
			get
			{
				return Parameters.FirstOrDefault(x => (uint)x.ParameterType == identity);
			}
		}


		public IEnumerable<IPlayerRoleDataContract> Roles
		{
			get
			{
				// Built on first access; the same list is returned afterwards.
				if (_roles == null)
				{
					_roles = GetRoles();
				}

				return _roles;
			}
		}

		#endregion


		private List<IParameterContractBase> GetParametersContracts()
		{
			return _scenarioData.Parameters.Select(x =>
			{
				// Each stored parameter is turned into a parameter object from its type
				// description, with group container and device type left Undefined; its stored
				// value is then applied using the value's full length.
				var par = ParameterBase.CreateParameter(new DbParameterTypeDescription(x), 0, ParametersIdentity.ParametersGroupContainerType.Undefined, DeviceType.Undefined);
				par.SetValue(x.Value, x.Value.Length);
				return (IParameterContractBase)par;
			}).ToList();
		}

		private List<IPlayerRoleDataContract> GetRoles()
		{
			// Each role receives this scenario contract and the log.
			return _scenarioData.Roles.Select(x => (IPlayerRoleDataContract)new PlayerRoleDataContract(x, this, _log)).ToList();
		}

		/// <summary>
		/// Builds an instance that holds only a display name and an image path, with no entity
		/// behind it.
		/// </summary>
		public static ScenarioDataContract CreateTest(string displayName, string imagePath)
		{
			return new ScenarioDataContract() { DisplayName = displayName,ImagePath = imagePath };
		}
	}

}
