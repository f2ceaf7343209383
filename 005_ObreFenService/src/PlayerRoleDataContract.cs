/*
 * Wraps a stored player role, copying its fields once at construction and replacing the display
 * name and description with a matching localization when one is found. Typed parameters are built
 * from the stored parameter entries on first access and then cached, and the indexer searches them
 * by parameter type. Two contracts are equal when their Ids match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.Data.Database.Enities;
using ObreFen.Data;
using ObreFen.Data.Database.LiteDb;
using ObreFen.Server.Parameters;

namespace ObreFen.Service
{
    public class PlayerRoleDataContract : IPlayerRoleDataContract, IEquatable<IPlayerRoleDataContract>
    {
        private readonly PlayerRoleData _roleData;

        private List<IParameterContractBase> _parameters;

        /// <summary>
        /// Takes the localization code from the scenario and keeps the scenario itself; the other
        /// constructor leaves Scenario null.
        /// </summary>
        public PlayerRoleDataContract(PlayerRoleData roleData, IScenarioDataContract scenario, FileLog log)
            : this(roleData, scenario.LocalizationCode, log)
        {
            Scenario = scenario;
        }

        public PlayerRoleDataContract(PlayerRoleData roleData, string localizationCode, FileLog log)
        {
            _roleData = roleData;

            Id = roleData.Id;
            Code = roleData.Code;
            IsSystem = roleData.IsSystem;
            DisplayName = roleData.DisplayName;
            Description = roleData.Description;
            ImagePath = roleData.ImagePath;

            var localizations = roleData.Localizations.ToList();
            // The first entry in stored order that matches wins. For example, with entries
            // [any-language, "ru"] and a request for "ru", the any-language entry is picked.
            var local = localizations.FirstOrDefault(x => string.Equals(x.LocalizationCode, localizationCode, StringComparison.OrdinalIgnoreCase) || x.LocalizationCode == LanguageManager.ANY_LANGUAGE_CODE);

            // An empty list always leaves local null, so this logs exactly when no localization
            // matched.
            if (localizations.Count == 0 || local == null)
            {
                log.Debug($"Unable to load localizations for role {roleData.Id}: count {localizations.Count}, was looking for localization {localizationCode}");
            }

            // Each field falls back separately, so a matched localization with a null DisplayName
            // still shows the role's own name. An empty string does not fall back.
            DisplayName = local?.DisplayName ?? roleData.DisplayName;
            Description = local?.Description ?? roleData.Description;

            // Null when nothing matched; it may hold the any-language code rather than the
            // requested one.
            LocalizationCode = local?.LocalizationCode;
        }

        public IScenarioDataContract Scenario { get; private set; }
        public string Code { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool IsSystem { get; private set; }
        public string ImagePath { get; private set; }
        public int Id { get; private set; }

        public string LocalizationCode { get; private set; }

        /// <summary>
        /// Built on the first read; later reads return the same list.
        /// </summary>
        public IEnumerable<IParameterContractBase> Parameters => _parameters ?? (_parameters = GetParametersContracts());

        public IParameterContractBase this[uint identity]
        {
            get
            {
                // Returns null when no parameter's type, cast to uint, equals identity.
                return Parameters.FirstOrDefault(x => (uint)x.ParameterType == identity);
            }
        }

        private List<IParameterContractBase> GetParametersContracts()
        {
            return _roleData.Parameters.Select(x =>
            {
                // Each stored entry becomes a parameter with a zero argument, an undefined group
                // and device, and null extras. It is then filled with the whole stored value, so
                // Value must be non-null.
                var param = ParameterBase.CreateParameter(new DbParameterTypeDescription(x), 0, ParametersIdentity.ParametersGroupContainerType.Undefined, DeviceType.Undefined, null, null);
                param.SetValue(x.Value, x.Value.Length);

                return (IParameterContractBase)param;

            }).ToList();
        }

        public override bool Equals(object other)
        {
            return Equals(other as IPlayerRoleDataContract);
        }

        /// <summary>
        /// Compares only Id; code, localization and parameters are ignored.
        /// </summary>
        public bool Equals(IPlayerRoleDataContract other)
        {
            if (other == null)
            {
                return false;
            }
            return Id == other.Id;
        }
    }
}
