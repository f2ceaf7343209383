/*
 * Device types form a tree. Physical types are what a device announces (the low 16 bits of its
 * serial number, DeviceTypeIndex); a physical type may carry logical devices, the game types it
 * can run, whose Index is the game type + 1 (a logical type may have kinds of its own, such as
 * the battle base's team base and outpost). IsOfPhysicalType looks up the physical part of the
 * tree, IsOfLogicalType the whole chain.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.Common
{
    public enum DeviceTypeIndex : short
    {
        Undefined = 0,
        Complex = 0x0010,
        FieldDevice = 0x0020,
        DigitalFlag = 0x0021,
        NuclearCase = 0x0022,
        Colibri = 0x0023,
        MobilePlayer = 0x0030
    }

    public class DeviceType
    {
        private static readonly List<DeviceType> _physicalTypes = new List<DeviceType>();
        private readonly List<DeviceType> _logicalDevices = new List<DeviceType>();

        public static readonly DeviceType Undefined = Physical(DeviceTypeIndex.Undefined, null);
        public static readonly DeviceType Complex = Physical(DeviceTypeIndex.Complex, null);
        public static readonly DeviceType MobilePlayer = Physical(DeviceTypeIndex.MobilePlayer, null);
        public static readonly DeviceType FieldDevice = Physical(DeviceTypeIndex.FieldDevice, null);
        public static readonly DeviceType DigitalFlag = Physical(DeviceTypeIndex.DigitalFlag, FieldDevice);
        public static readonly DeviceType NuclearCase = Physical(DeviceTypeIndex.NuclearCase, FieldDevice);
        public static readonly DeviceType CapturePoint = new DeviceType(nameof(CapturePoint), DigitalFlag);
        public static readonly DeviceType BattleBase = new DeviceType(nameof(BattleBase), DigitalFlag);
        public static readonly DeviceType DF_DigitalFlag = new DeviceType(nameof(DF_DigitalFlag), DigitalFlag);
        public static readonly DeviceType DF_TeamBase = new DeviceType(nameof(DF_TeamBase), BattleBase);
        public static readonly DeviceType DF_Outpost = new DeviceType(nameof(DF_Outpost), BattleBase);
        public static readonly DeviceType NC_DirtyBomb = new DeviceType(nameof(NC_DirtyBomb), NuclearCase);
        public static readonly DeviceType NC_JudgmentDay = new DeviceType(nameof(NC_JudgmentDay), NuclearCase);
        public static readonly DeviceType NC_SecretCode = new DeviceType(nameof(NC_SecretCode), NuclearCase);
        public static readonly DeviceType Colibri = Physical(DeviceTypeIndex.Colibri, FieldDevice);

        private DeviceType(string name, DeviceType parent, short? index = null)
        {
            Name = name;
            Parent = parent;
            IsPhysical = index.HasValue;
            if (!IsPhysical)
                parent._logicalDevices.Add(this);
            Index = index ?? (short)parent._logicalDevices.Count;
        }

        private static DeviceType Physical(DeviceTypeIndex index, DeviceType parent)
        {
            var type = new DeviceType(index.ToString(), parent, index.ToShort());
            _physicalTypes.Add(type);
            return type;
        }

        public short Index { get; }
        public string Name { get; }
        public DeviceType Parent { get; }
        public bool IsPhysical { get; }
        public IReadOnlyList<DeviceType> LogicalDevices => _logicalDevices;

        /// <summary>Players and bases (which belong to a team) take a team colour; flags, capture points and bombs start neutral.</summary>
        public bool SetTeamColorAvailable => !IsOfPhysicalType(FieldDevice) || IsOfLogicalType(BattleBase);

        public DeviceType GetNearestPhysicalParent()
        {
            var type = this;
            while (!type.IsPhysical)
                type = type.Parent;
            return type;
        }

        public bool IsOfPhysicalType(DeviceType type) => GetNearestPhysicalParent().IsOfLogicalType(type);

        public bool IsOfLogicalType(DeviceType type)
        {
            for (var current = this; current != null; current = current.Parent)
            {
                if (current == type)
                    return true;
            }
            return false;
        }

        public static explicit operator DeviceType(short index) => _physicalTypes.FirstOrDefault(x => x.Index == index) ?? Undefined;

        public override string ToString() => Name;
    }
}
