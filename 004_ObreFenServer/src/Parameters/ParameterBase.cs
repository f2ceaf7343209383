/*
 * Shared state and lifecycle for device parameters: identity fields fixed at construction, the raw
 * bytes from the last set, and a change event. CreateParameter picks ArrayParameter or Parameter,
 * closed over the description's element type. SetValue stores the bytes, lets the subclass decode
 * them through SetValueInner, then raises ValueChanged. Cloning builds an empty copy through
 * CloneWithoutValue and gives it bytes, either from another parameter's ToBytes or passed in
 * directly.
 */
using ObreFen.Common;
using ObreFen.Server.Parameters;
using System;
using System.Linq;

namespace ObreFen.Server.Parameters
{
    public abstract class ParameterBase : IParameterContractBase
    {
        /// <summary>
        /// Raw bytes from the last SetValue call, stored by reference. IsValueSet depends on these
        /// bytes, not on the decoded value.
        /// </summary>
        private byte[] _originalValue;

        protected readonly CompoundParameterAttribute _compoundAttribute;
        #region prot
        public abstract bool IsValueEquals(byte[] byteValue, int valueSize);
        protected abstract void SetValueInner(byte[] buff, int valueSize);
        public abstract string ToFullString();
        public abstract string ToExtendedFullString();

        public abstract string ToValueString();
        public abstract byte[] ToBytes();
        public abstract ParameterBase CloneWithoutValue();

        #endregion

        #region Ctor
        protected ParameterBase(IParameterTypeDescription typeDescr, byte index, ParametersIdentity.ParametersGroupContainerType group, DeviceType deviceType, IsFirmwareVersionHigherDelegate isFirmwareHigherDelegate, CompoundParameterAttribute compoundAttribute)
        {
            Index = index;
            TypeDescr = typeDescr;
            Group = group;
            DeviceType = deviceType;
            IsFirmwareVersionHigher = isFirmwareHigherDelegate;
            _compoundAttribute = compoundAttribute;
        }
        #endregion

        #region Public
        public ParametersIdentity.ParametersGroupContainerType Group { get; }
        public ParametersIdentity.Parameters ParameterType => (ParametersIdentity.Parameters)TypeDescr.Id;
        public IParameterTypeDescription TypeDescr { get; }
        public byte Index { get; }

        public DeviceType DeviceType { get; }

        protected IsFirmwareVersionHigherDelegate IsFirmwareVersionHigher { get; }
        #endregion

        #region Public Void
        public event Action<IParameterContractBase> ValueChanged;

        public void SetValue(byte[] buff, int valueSize)
        {
            // valueSize may be smaller than the buffer but never larger. Subclasses read it as a
            // byte length (Parameter) or as an element count (ArrayParameter).
            if (buff.Length < valueSize)
                throw new ArgumentException();
            _originalValue = buff;
            if ((int)ParameterType == 0x3000003)
            {
                _originalValue.Max();
            }
            SetValueInner(_originalValue, valueSize);
            // Raised after decoding, so handlers see the new value.
            ValueChanged?.Invoke(this);
        }
        #endregion

        public IParameterContractBase CloneWithValue(IParameterContractBase valueSource)
        {
            var p = CloneWithoutValue();
            var bytes = valueSource.ToBytes();
            // The length of the source's encoded bytes becomes the copy's valueSize.
            p.SetValue(bytes, bytes.Length);
            return p;
        }

        public IParameterContractBase CloneWithValue(byte[] newValue)
        {
            var p = CloneWithoutValue();
            p.SetValue(newValue, newValue.Length);
            return p;
        }

        /// <summary>
        /// A parameter counts as unset both when SetValue was never called and when it was given an
        /// empty buffer.
        /// </summary>
        public bool IsValueSet => _originalValue != null && _originalValue.Any();

        public static ParameterBase CreateParameter(IParameterTypeDescription typeDescr, byte index, ParametersIdentity.ParametersGroupContainerType group, DeviceType deviceType, IsFirmwareVersionHigherDelegate isFirmwareVersionHigherDelegate = null, CompoundParameterAttribute compoundAttribute = null)
        {
            var type = typeDescr.IsArray ? typeof(ArrayParameter<>) : typeof(Parameter<>);
            var valueParameterType = typeDescr.GetParameterElementType();
            var typedType = type.MakeGenericType(valueParameterType);
            // Arguments are passed by position, so their order must match the subclasses'
            // constructor signature. For example, an array description with Int32 elements yields
            // ArrayParameter<Int32>.
            return (ParameterBase)Activator.CreateInstance(typedType, typeDescr, index, group, deviceType, isFirmwareVersionHigherDelegate, compoundAttribute);
        }

        #region Compound
        public bool IsCompound()
        {

            // Without a compound attribute the parameter is never compound; otherwise the firmware
            // delegate decides, using the attribute's start version.
            return _compoundAttribute == null ? false : IsFirmwareVersionHigher(_compoundAttribute.StartFirmwareVersion);
            
        }
        #endregion
    }
}
