/*
 * Keeps a group's parameters in one dictionary keyed by each parameter's TypeDescr.Id, so the
 * indexer and Parameters read the same store.
 */
using ObreFen.Common;
using System.Collections.Generic;

namespace ObreFen.WPF
{
    public class MockParameterGroupContract : IParametersGroupContract
    {
        public ParametersIdentity.ParametersGroupContainerType GroupType { get; }

        public IEnumerable<IParameterContractBase> Parameters => _parametersById.Values;

        public DeviceType DeviceType => DeviceType.Undefined;

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IParameterContractBase this[uint identity] => !_parametersById.ContainsKey(identity) ? null : _parametersById[identity];

        public MockParameterGroupContract(ParametersIdentity.ParametersGroupContainerType groupType)
        {
            GroupType = groupType;
        }

        /// <summary>
        /// A parameter whose id is already present is rejected with false, and the stored one is
        /// kept; otherwise it is added and true is returned.
        /// </summary>
        public bool AddParameter(IParameterContractBase parameter)
        {
            if (_parametersById.ContainsKey(parameter.TypeDescr.Id)) return false;
            _parametersById.Add(parameter.TypeDescr.Id, parameter);
            return true;
        }

        private readonly Dictionary<uint, IParameterContractBase> _parametersById = new Dictionary<uint, IParameterContractBase>();
    }
}
