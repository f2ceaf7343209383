using System.Collections.Generic;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class DefaultPlayerRole : IPlayerRoleDataContract
    {
        #region Constructors

        public DefaultPlayerRole()
        {
        }

        #endregion

        #region Interface implementations

        /// <summary>
        /// Returns null for every identity, so callers receive no parameter contract.
        /// </summary>
        public IParameterContractBase this[uint identity] => null;

        public string ImagePath => "pack://application:,,,/Resources/Images/PlayerAvatars/custom.jpg";

        public IScenarioDataContract Scenario { get; }

        public string Code { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public bool IsSystem { get; }

        public bool IsScenarioDefaultRole { get; private set; }


        public IEnumerable<IParameterContractBase> Parameters { get; }


        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public int Id { get; }

        public string LocalizationCode { get; private set; }

        /// <summary>
        /// False even when compared with itself, so this role never matches another.
        /// </summary>
        public bool Equals(IPlayerRoleDataContract other)
        {
            return false;
        }
        #endregion
    }
}
