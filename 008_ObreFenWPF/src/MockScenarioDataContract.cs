/*
 * Builds mock scenarios holding roles, weapons and parameters, with an image taken from
 * ScenarioItemViewModel.ScenarioImages. CreateRandom stores the collections as passed, and Create
 * passes null for all three. Initialize must therefore fill them before Clone or the indexer is
 * used. Clone produces an editable, non-system copy that copies each collection through the
 * concrete mock types but keeps the source id. Each new scenario and each clone takes a number
 * from the shared static counter.
 */
namespace ObreFen.WPF
{
    using System.Collections.Generic;
    using System.Dynamic;
    using System.IO;
    using System.Linq;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;
    using static ObreFen.Common.ParametersIdentity;

    public class MockScenarioDataContract : IScenarioDataContract
    {
        public MockScenarioDataContract(string imagePath, bool isReadOnly, IEnumerable<IPlayerRoleDataContract> roles, IEnumerable<IWeaponDataContract> weapons,
            string code, string displayName, string description, bool isSystem, IEnumerable<IParameterContractBase> parameters, int id)
        {
            ImagePath = imagePath;
            IsReadOnly = isReadOnly;
            Roles = roles;
            Weapons = weapons;
            Code = code;
            DisplayName = displayName;
            Description = description;
            IsSystem = isSystem;
            Parameters = parameters;
            Id = id;
        }

        private static int _counter = 1;


        public static IScenarioDataContract CreateRandom(bool isSystem, string name, string imageName, string description,
            IEnumerable<IPlayerRoleDataContract> roles, IEnumerable<IWeaponDataContract> weapons, IEnumerable<IParameterContractBase> parameters)
        {
            // The image is the first entry whose file name equals imageName plus .jpg, so
            // imageName forest matches an entry named forest.jpg; with no match the first image is
            // used. isSystem sets both IsReadOnly and IsSystem.
            return new MockScenarioDataContract(ScenarioItemViewModel.ScenarioImages.FirstOrDefault(i => Path.GetFileName(i) == imageName + ".jpg") 
                    ?? ScenarioItemViewModel.ScenarioImages[0], 
                isSystem, roles, weapons,
                "Default", name, description, isSystem, parameters, _counter++);
        }

        public static IScenarioDataContract Create(bool isSystem, string name, string imageName, string description)
        {
            return CreateRandom(isSystem, name, imageName, description, null, null, null);
        }

        public void Initialize(IEnumerable<IPlayerRoleDataContract> roles, IEnumerable<IWeaponDataContract> weapons, IEnumerable<IParameterContractBase> parameters)
        {
            Roles = roles;
            Weapons = weapons;
            Parameters = parameters;
        }

        public IScenarioDataContract Clone()
        {
            var roles = new List<IPlayerRoleDataContract>();
            var weapons = new List<IWeaponDataContract>();
            var parameters = new List<IParameterContractBase>();
            // The casts require the concrete mock types, and parameters must be
            // MockParameterContract<int>; other implementations raise InvalidCastException, and
            // null collections raise NullReferenceException.
            foreach (var role in Roles)
            {
                roles.Add(((MockPlayerRoleDataContract)role).Clone());
            }

            foreach (var weapon in Weapons)
            {
                weapons.Add(((MockWeaponDataContract)weapon).Clone());
            }

            foreach (var parameter in Parameters)
            {
                parameters.Add(((MockParameterContract<int>)parameter).Clone());
            }
            // The clone is never read-only or system and draws a new display name from the
            // counter, but it keeps Id, so both scenarios share one id. Cloned roles and weapons
            // still reference the source scenario.
            return new MockScenarioDataContract(ImagePath, isReadOnly: false, roles: roles, weapons: weapons, code: Code,
                displayName: $"Scenario #{_counter++}", description: Description, isSystem: false, parameters: parameters, id: Id);
        }

        public IParameterContractBase this[uint identity] => Parameters.FirstOrDefault(x => (uint)x.ParameterType == identity);

        public string ImagePath { get; }
        public bool IsReadOnly { get; }
        public IEnumerable<IPlayerRoleDataContract> Roles { get; private set; }
        public IEnumerable<IWeaponDataContract> Weapons { get; private set; }
        public string Code { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool IsSystem { get; }

        /// <summary>
        /// Never assigned, so it stays at default(DateTime).
        /// </summary>
        public System.DateTime UpdatedAt { get; }

        public bool ShuffleSounds { get; set; }
        public IEnumerable<IParameterContractBase> Parameters { get; private set; }
        public int Id { get; }
        public string LocalizationCode => "en-US";
        /// <summary>
        /// The factory methods set Code to Default, so scenarios made here report false.
        /// </summary>
        public bool IsRoyalBattle => Code == "RoyalBattle";
    }
}
