/*
 * Describe device parameters at three levels: a type description (id, element length, sign, array
 * and write flags), a parameter that holds a value and raises ValueChanged, and the groups and
 * slots that hold parameters and look them up by identity. ISlotContract adds a device slot's
 * state, battery, signal and firmware data to its parameters. IParameterContract<T> adds a typed
 * Value and a conversion from any T to bytes.
 */
using System;
using System.Collections.Generic;

namespace ObreFen.Common
{
    /// <summary>Type of one device or database parameter: id, element length, sign, array, access.</summary>
    public interface IParameterTypeDescription
    {
        ProtocolVersion Version { get; }
        uint Id { get; }
        int ByteLength { get; }
        bool HasSign { get; }
        bool IsWritable { get; }
        bool IsArray { get; }
        int OriginalLengthInBytes { get; }
        string Name { get; }
        bool IsDefined { get; }
        Type GetParameterType();
        Type GetParameterElementType();
        string ToShortString();
        string ToFullString();
        string ToExtendedFullString();
    }

    public interface IParameterContractBase
    {
        /// <summary>
        /// The event passes the changed parameter itself, so one handler can serve many parameters.
        /// </summary>
        event Action<IParameterContractBase> ValueChanged;
        byte Index { get; }
        ParametersIdentity.Parameters ParameterType { get; }
        IParameterTypeDescription TypeDescr { get; }
        ParametersIdentity.ParametersGroupContainerType Group { get; }
        DeviceType DeviceType { get; }
        byte[] ToBytes();
        string ToValueString();
        bool IsCompound();
    }

    public interface IParameterContract<T> : IParameterContractBase
    {
        T Value { get; }
        byte[] ConvertValueToBytes(T value);
    }

    public interface IParametersGroupContract
    {
        ParametersIdentity.ParametersGroupContainerType GroupType { get; }
        DeviceType DeviceType { get; }
        IEnumerable<IParameterContractBase> Parameters { get; }
        IParameterContractBase this[uint identity] { get; }
        /// <summary>
        /// Returns a bool, so callers learn whether the group actually took the parameter.
        /// </summary>
        bool AddParameter(IParameterContractBase parameter);
    }

    /// <summary>One slot of a device (its own board or a connected client) and its parameters.</summary>
    public interface ISlotContract
    {
        ParametersIdentity.SlotContainerType SlotType { get; }
        bool IsPhysicalDevice { get; }
        uint SlotNumber { get; }
        DeviceType DeviceType { get; }
        SlotState State { get; }
        byte BatteryLevel { get; }
        /// <summary>
        /// A signed byte, because RSSI values in dBm are usually negative.
        /// </summary>
        sbyte Rssi { get; }
        string SerialNumber { get; }
        string FirmwareVersion { get; }
        uint HardwareVersion { get; }
        int HardwareGeneration { get; }
        /// <summary>
        /// Three indexers look up a single parameter: by raw uint id, by the Parameters enum, or by
        /// Identity.
        /// </summary>
        IParameterContractBase this[uint identity] { get; }
        IParameterContractBase this[ParametersIdentity.Parameters identity] { get; }
        IParameterContractBase this[Identity identity] { get; }
        /// <summary>
        /// Indexing by group type returns a sequence, because a slot can hold more than one group
        /// of the same type.
        /// </summary>
        IEnumerable<IParametersGroupContract> this[ParametersIdentity.ParametersGroupContainerType group] { get; }
        IEnumerable<IParameterContractBase> Parameters { get; }
        /// <summary>
        /// The two overloads take the minimum version as a string or as a number.
        /// </summary>
        bool IsFirmwareHigher(string minRequiredVersion);
        bool IsFirmwareHigher(uint minRequiredVersion);
        void SetSlotState();
        void ResetConnectionState();
        string GetSlotName();
    }
}
