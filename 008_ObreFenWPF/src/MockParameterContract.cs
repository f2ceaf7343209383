/*
 * Supplies parameter objects that carry a typed value and identity metadata but produce no bytes.
 * The generic class takes its value, index, parameter type, group, type description and device
 * type from the constructor. Its static Create fills the description from
 * MockParameterTypeDescription and hands out sequential indexes through a ref counter. The base
 * class answers ToBytes with an empty array, IsCompound with false and ToValueString with
 * NotSupportedException. SetValue forwards to SetValueInner, which the generic class rejects, so a
 * value stays as it was built.
 */
namespace ObreFen.WPF
{
    using System;

    using ObreFen.Common;
    using ObreFen.Common.Extensions;
    using static ObreFen.Common.ParametersIdentity;

    public abstract class MockParameterContractBase : IParameterContractBase
    {
        public event Action<IParameterContractBase> ValueChanged;

        public byte[] ToBytes()
        {
            return new byte[0];
        }

        /// <summary>
        /// Delegates to the subclass hook; for MockParameterContract&lt;T&gt; the hook throws
        /// NotSupportedException, so no value can be changed through this call.
        /// </summary>
        public void SetValue(IParameterContractBase parameter)
        {
            SetValueInner(parameter);
        }

        protected abstract void SetValueInner(IParameterContractBase parameter);

        public bool IsCompound()
        {
            return false;
        }

        public string ToValueString()
        {
            throw new NotSupportedException();
        }

        public byte Index { get; protected set; }

        public Parameters ParameterType { get; protected set; }
        public IParameterTypeDescription TypeDescr { get; protected set; }
        public ParametersGroupContainerType Group { get; protected set; }
        public DeviceType DeviceType { get; protected set; }
    }

    public class MockParameterContract<T> : MockParameterContractBase, IParameterContract<T>
    {
        public MockParameterContract(T value, byte index, Parameters parameterType, ParametersGroupContainerType group, IParameterTypeDescription typeDescr, DeviceType deviceType)
        {
            Value = value;
            Index = index;
            ParameterType = parameterType;
            TypeDescr = typeDescr;
            Group = group;
            DeviceType = deviceType;
        }

        public T Value { get; private set; }
        public event Action<IParameterContractBase> ValueChanged;

        public byte[] ConvertValueToBytes(T value)
        {
            return new byte[0];
        }

        /// <summary>
        /// index is post-incremented: a caller holding 5 gets a parameter with Index 5 and holds 6
        /// afterwards, so reusing one variable numbers parameters in call order.
        /// </summary>
        public static IParameterContractBase Create(ref byte index, DeviceType deviceType, Parameters parameter, T value = default(T), ParametersGroupContainerType group = ParametersGroupContainerType.None)
        {
            return new MockParameterContract<T>(value, index++, parameter, group, MockParameterTypeDescription<T>.Create<T>(parameter), deviceType);
        }

        /// <summary>
        /// Copies every property into a new instance; the type description object is shared with
        /// the source, not rebuilt.
        /// </summary>
        public IParameterContractBase Clone()
        {
            return new MockParameterContract<T>(Value, Index, ParameterType, Group, TypeDescr, DeviceType);
        }

        protected override void SetValueInner(IParameterContractBase parameter)
        {
            throw new NotSupportedException();
        }
    }
}
