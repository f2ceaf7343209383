/*
 * Holds the parameters of one container type for one device type, keyed by each parameter's type
 * id so that every id appears at most once and can be looked up directly.
 */
#region

using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Data;
using ObreFen.Data.Database.Enities;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using ParametersGroupContainerType = ObreFen.Common.ParametersIdentity.ParametersGroupContainerType;

#endregion

namespace ObreFen.Server
{
  internal class ParametersGroup : IParametersGroupContract
  {
    public ParametersGroup(ParametersGroupContainerType groupType, DeviceType deviceType)
    {
      GroupType = groupType;
      DeviceType = deviceType;
    }

    public bool AddParameter(IParameterContractBase parameter)
    {
      // The first parameter added for an id is kept; a later one with the same id is rejected with
      // false instead of replacing it.
      if (_parametersById.ContainsKey(parameter.TypeDescr.Id))
      {
        return false;
      }

      _parametersById.Add(parameter.TypeDescr.Id, parameter);

      return true;
    }

    public ParametersGroupContainerType GroupType { get; }
    public DeviceType DeviceType { get; }

    public IEnumerable<IParameterContractBase> Parameters => _parametersById.Values;

    /// <summary>
    /// An unknown id yields null rather than throwing KeyNotFoundException.
    /// </summary>
    public IParameterContractBase this[uint identity] => _parametersById.ContainsKey(identity) ? _parametersById[identity] : null;

    private readonly Dictionary<uint, IParameterContractBase> _parametersById = new Dictionary<uint, IParameterContractBase>();
  }
}
