/*
 * View model over a player role contract. Identity, code, image and scenario are read through from
 * the wrapped role, while display name, description, visibility and the scenario-default flag are
 * copied once and then raise change notifications. At construction each role parameter is mapped
 * through ParametersMapper for protocol V11_1 and stored by its type-description id, which the
 * indexer and Parameters read. Equality is by role Id only, and Dispose disposes the mapped
 * parameter view models and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;
using ObreFen.WPF.ViewModel.Device.Parameters;

namespace ObreFen.WPF.ViewModel
{
    public class PlayerRoleViewModel : BaseViewModel, IPlayerRoleDataContract, IEquatable<IPlayerRoleDataContract>
    {
        private readonly IPlayerRoleDataContract _role;
        /// <summary>
        /// Keyed by the parameter's TypeDescr.Id; GenerateParameters replaces it with a new
        /// dictionary.
        /// </summary>
        private Dictionary<uint, IParameterContractBase> _parametersByIdentity = new Dictionary<uint, IParameterContractBase>();
        private string _displayName;
        private bool _isVisible;
        private string _description;
        private bool _isScenarioDefaultRole;

        /// <summary>
        /// Идентификатор роли
        /// </summary>
        public int Id => _role.Id;

        /// <summary>
        /// Код роли
        /// </summary>
        public string Code => _role.Code;

        /// <summary>
        /// Примечание: хотим видеть только пользовательские роли.
        /// Признак системности-- для устройств.
        /// </summary>
        public bool IsSystem => _role.IsSystem;

        /// <summary>
        /// Путь к изображению роли
        /// </summary>
        public string ImagePath => _role.ImagePath;
        public string LocalizationCode { get; set; }

        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public bool IsNonSystemDefaultRole { get; }
        /// <summary>
        /// Сценарий, которому принадлежит данный контракт роли
        /// </summary>
        public IScenarioDataContract Scenario => _role.Scenario;

        /// <summary>
        /// Индексатор параметров роли
        /// </summary>
        /// <param name="identity">Параметр идентификатора</param>
        /// <returns>Параметр с таким идентификатором</returns>
        public IParameterContractBase this[uint identity]
        {
            // Returns null for an unknown id rather than throwing.
            get
            {
                if (!_parametersByIdentity.ContainsKey(identity))
                {
                    return null;
                }

                return _parametersByIdentity[identity];
            }
        }

        /// <summary>
        /// Конструктор VM для роли
        /// </summary>
        /// <param name="role">Исходная роль</param>
        public PlayerRoleViewModel(IPlayerRoleDataContract role)
        {
            _role = role;

            _description = _role.Description;
            _displayName = _role.DisplayName;
            LocalizationCode = _role.LocalizationCode;

            IsVisible = true;

            // True for every role whose Code differs from the enum member name, that is any code
            // other than "Default".
            IsNonSystemDefaultRole = _role.Code != PlayerRoleType.Default.ToString();

            IsScenarioDefaultRole = _role.IsScenarioDefaultRole;

            // Runs after _role is set, since it reads _role.Parameters.
            GenerateParameters();
        }

        /// <summary>
        /// Коллекция параметров роли
        /// </summary>
        public IEnumerable<IParameterContractBase> Parameters => _parametersByIdentity.Values;

        /// <summary>
        /// Отображаемое имя роли
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            // Also raises the change for DisplayNameUppercase, which is derived from the same
            // field.
            set => this.SetField(ref _displayName, value, nameof(DisplayName), nameof(DisplayNameUppercase));
        }

        public string DisplayNameUppercase
        {
            // Computed on each read, using the current culture's upper-casing.
            get => _displayName.ToUpper();
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.SetField(ref _isVisible, value, nameof(IsVisible));
        }

        public string Description
        {
            get => _description;
            set => this.SetField(ref _description, value, nameof(Description));
        }

        public bool IsScenarioDefaultRole
        {
            get => _isScenarioDefaultRole;
            set => this.SetField(ref _isScenarioDefaultRole, value, nameof(IsScenarioDefaultRole));
        }

        private void GenerateParameters()
        {
            // The source sequence is read into a list once, before mapping.
            var parameters = _role.Parameters.ToList();
            _parametersByIdentity = new Dictionary<uint, IParameterContractBase>();
            foreach (var parameter in parameters)
            {
                _ = parameter.TypeDescr;

                // Parameters the mapper returns null for are skipped.
                IParameterViewModelBase mappedParameter = ParametersMapper.Map(parameter, ProtocolVersion.V11_1);
                if (mappedParameter != null && parameter != null && parameter.TypeDescr != null)
                {
                    try
                    {
                        // Dictionary.Add throws on a repeated id and the exception is swallowed,
                        // so the first parameter with that id wins and later ones are dropped.
                        _parametersByIdentity.Add(parameter.TypeDescr.Id, mappedParameter);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #region IEquatable<IPlayerRoleDataContract> Members

        public override bool Equals(object other)
        {
            // Any object that is not an IPlayerRoleDataContract, including null, compares unequal.
            return Equals(other as IPlayerRoleDataContract);
        }

        public bool Equals(IPlayerRoleDataContract other)
        {
            if (other == null)
            {
                return false;
            }

            // Two roles with the same Id are equal even if their other fields differ.
            return Id.Equals(other.Id);
        }

        #endregion

        #region IDisposable Member

        public override void Dispose()
        {
            base.Dispose();

            // Entries that are not IParameterViewModelBase are skipped and not disposed.
            foreach (var param in _parametersByIdentity)
            {
                (param.Value as IParameterViewModelBase)?.Dispose();
            }

            _parametersByIdentity.Clear();
        }

        #endregion
    }
}
