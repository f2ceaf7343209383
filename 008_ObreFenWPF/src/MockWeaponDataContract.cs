/*
 * Models a weapon tied to a scenario and a recommended role, with a parameter list searched by
 * identity number. CreateRandom numbers weapons from a static counter and takes IsSystem from the
 * scenario. The single-argument overload leaves scenario, role and parameters null, for Initialize
 * to supply later. Clone makes a shallow copy with the same id.
 */
namespace ObreFen.WPF
{
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;
    using static ObreFen.Common.ParametersIdentity;

    public class MockWeaponDataContract : IWeaponDataContract
    {
        public MockWeaponDataContract(WeaponType weaponType, IScenarioDataContract scenario, IPlayerRoleDataContract recommendedRole, string code,
            string displayName, string description, bool isSystem, IEnumerable<IParameterContractBase> parameters, int id)
        {
            WeaponType = weaponType;
            Scenario = scenario;
            RecommendedRole = recommendedRole;
            Code = code;
            DisplayName = displayName;
            Description = description;
            IsSystem = isSystem;
            Parameters = parameters;
            Id = id;
        }

        /// <summary>
        /// Scans Parameters for the first entry whose ParameterType number equals identity and
        /// returns null when none does; Parameters must be set first, or FirstOrDefault throws.
        /// </summary>
        public IParameterContractBase this[uint identity] => Parameters.FirstOrDefault(x=> (uint)x.ParameterType == identity);

        private static int _counter = 1;

        public static IWeaponDataContract CreateRandom(IScenarioDataContract scenario, WeaponType weaponType, IPlayerRoleDataContract recommendedRole, IEnumerable<IParameterContractBase> parameters)
        {
            // With no scenario, IsSystem falls back to false.
            return new MockWeaponDataContract(weaponType, scenario, recommendedRole, "Default", $"Weapon #{_counter}", $"Weapon Description #{_counter}", scenario?.IsSystem??false, parameters, _counter++);
        }

        public static IWeaponDataContract CreateRandom(WeaponType weaponType)
        {
            return CreateRandom(null, weaponType, null, null);
        }

        public void Initialize(IScenarioDataContract scenario, IPlayerRoleDataContract recommendedRole, IEnumerable<IParameterContractBase> parameters)
        {
            Scenario = scenario;
            RecommendedRole = recommendedRole;
            Parameters = parameters;
            // Initialize takes IsSystem again from the new scenario, which therefore must not be
            // null.
            IsSystem = scenario.IsSystem;
        }

        /// <summary>
        /// Shares scenario, role and the parameter sequence with the source; only the weapon object
        /// itself is new.
        /// </summary>
        public IWeaponDataContract Clone()
        {
            return new MockWeaponDataContract(this.WeaponType,  this.Scenario,  this.RecommendedRole, Code, DisplayName,
                Description, IsSystem, Parameters, Id);
        }



        public WeaponType WeaponType { get; }
        public IScenarioDataContract Scenario { get; private set; }
        public IPlayerRoleDataContract RecommendedRole { get; private set; }
        public string Code { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool IsSystem { get; private set; }
        public IEnumerable<IParameterContractBase> Parameters { get; private set; }
        public int Id { get; }
    }
}
