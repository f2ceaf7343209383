/*
 * Models a player role as scenario-linked metadata plus a parameter list, built with generated
 * names and ids. CreateRandom numbers roles from a static counter, and the id also picks an image
 * path from a fixed list of eight. Scenario and Parameters can be supplied later through
 * Initialize. The indexer needs them, since it scans Parameters for the first entry whose
 * ParameterType number matches. Equality and cloning both rest on the id.
 */
namespace ObreFen.WPF
{
    using System.Collections.Generic;
    using System.Dynamic;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;
    using static ObreFen.Common.ParametersIdentity;
    using System.Linq;

    public class MockPlayerRoleDataContract : IPlayerRoleDataContract
    {
        /// <summary>
        /// Returns null when nothing matches; Parameters must already be set, as CreateRandom()
        /// leaves it null and FirstOrDefault then throws.
        /// </summary>
        public IParameterContractBase this[uint identity] => Parameters.FirstOrDefault(x => (uint)x.ParameterType == identity);

        public MockPlayerRoleDataContract(IScenarioDataContract scenario, string code, string displayName, string description, bool isSystem,
            IEnumerable<IParameterContractBase> parameters, int id)
        {
            // Ids above 8 are clamped to keep the image lookup in range, and Id stores the clamped
            // value, so the ninth and tenth roles both get Id 8. The id must be at least 1 because
            // the list is read at id - 1.
            if (id > 8)
            {
                id = 8;
            }
            Scenario = scenario;
            Code = code;
            DisplayName = displayName;
            Description = description;
            IsSystem = isSystem;
            ImagePath = _roleImagePathList[id - 1];
            Parameters = parameters;
            Id = id;
        }

        private static int _counter = 1;

        private static List<string> _roleImagePathList = new List<string>()
        {
            "pack://application:,,,/Resources/Images/Roles/sniper.png",
            "pack://application:,,,/Resources/Images/Roles/stormtrooper.png",
            "pack://application:,,,/Resources/Images/Roles/scout.png",
            "pack://application:,,,/Resources/Images/Roles/machinegunner.png",
            "pack://application:,,,/Resources/Images/Roles/commander.png",
            "pack://application:,,,/Resources/Images/Roles/engineer.png",
            "pack://application:,,,/Resources/Images/Roles/medic.png",
            "pack://application:,,,/Resources/Images/PlayerAvatars/custom.jpg"
        };

        public static IPlayerRoleDataContract CreateRandom(IScenarioDataContract scenario, IEnumerable<IParameterContractBase> parameters)
        {
            // Display name, description and id all read the same counter value; it increments only
            // while the last argument is evaluated.
            return new MockPlayerRoleDataContract(scenario, "Default", $"Player Role #{_counter}", $"Player Role Description #{_counter}", false, parameters, _counter++);
        }

        public static IPlayerRoleDataContract CreateRandom()
        {
            return CreateRandom(null, null);
        }

        public void Initialize(IScenarioDataContract scenario, IEnumerable<IParameterContractBase> parameters)
        {
            Scenario = scenario;
            Parameters = parameters;
        }

       

        public IScenarioDataContract Scenario { get; private set; }
        public string Code { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public string ImagePath { get; }
        public string LocalizationCode => "en-US";
        public bool IsSystem { get; }
        public IEnumerable<IParameterContractBase> Parameters { get; private set; }
        public int Id { get; }

        /// <summary>
        /// Shares the scenario and the parameter sequence with the source and keeps its id, so the
        /// copy equals the original.
        /// </summary>
        public IPlayerRoleDataContract Clone()
        {
            return new MockPlayerRoleDataContract(Scenario, Code, DisplayName, Description, IsSystem, Parameters, Id);
        }



        /// <summary>
        /// Compares ids only; because of the clamp, any two roles created from the eighth onward
        /// are equal.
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
