/*
 * View model over a weapon contract. Type, id, code and system flag are read through from the
 * wrapped weapon, while display name and description are copied at construction and raise change
 * notifications. Parameters is a list of the parameter dictionary's values, taken on first read
 * and cached; the indexer searches that list. RecommendedRole wraps the weapon's role in a
 * PlayerRoleViewModel that is created on first read and reused.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF.ViewModel
{
    public class WeaponViewModel : BaseViewModel, IWeaponDataContract
    {
        private readonly IWeaponDataContract _weapon;
        /// <summary>
        /// Parameters copies this map's values only on its first read.
        /// </summary>
        private Dictionary<uint, IParameterContractBase> _parametersControlsByIdentity = new Dictionary<uint, IParameterContractBase>();
        private IEnumerable<IParameterContractBase> _parameters;
        private PlayerRoleViewModel _recommendedRole;
        private string _displayName;
        private string _description;

        public WeaponViewModel(IWeaponDataContract weapon)
        {
            _weapon = weapon;
            _displayName = _weapon.DisplayName;
            _description = _weapon.Description;
        }

        /// <summary>
        /// Implements <see cref="IWeaponDataContract.WeaponType"/>
        /// </summary>
        public WeaponType WeaponType => _weapon.WeaponType;

        public int Id => _weapon.Id;

        public string Code => _weapon.Code;

        /// <summary>
        /// Примечание: хотим видеть только пользовательские оружия.
        /// </summary>
        public bool IsSystem => _weapon.IsSystem;

        /// <summary>
        /// Linear search over the cached list that compares ParameterIdentification as uint;
        /// returns null when nothing matches.
        /// </summary>
        public IParameterContractBase this[uint identity] => Parameters.FirstOrDefault(x => (uint)x.ParameterIdentification == identity);

        public IEnumerable<IParameterContractBase> Parameters
        {
            get
            {
                _ = _parametersControlsByIdentity.Count;
                // Once the list is built, later changes to the dictionary do not show up in
                // Parameters.
                if (_parameters == null)
                {
                    _parameters = _parametersControlsByIdentity.Values.ToList();
                }

                return _parameters;
            }
        }

        public IPlayerRoleDataContract RecommendedRole
        {
            get
            {
                // Checked on every read, so a role later cleared on the source gives null even
                // when a view model is cached.
                if (_weapon.RecommendedRole == null)
                {
                    return null;
                }
                if (_recommendedRole != null)
                {
                    return _recommendedRole;
                }

                // Created on first read and returned again afterwards, so the PlayerRoleViewModel
                // maps its parameters only once.
                return _recommendedRole = new PlayerRoleViewModel(_weapon.RecommendedRole);
            }
        }

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => this.SetField(ref _displayName, value, nameof(DisplayName));
        }
        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get => _description;
            set => this.SetField(ref _description, value, nameof(Description));
        }
    }

}
