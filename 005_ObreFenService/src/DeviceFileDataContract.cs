/*
 * Holds the description of one file stored on a device: its id, slot number, optional weapon type,
 * CRC and size. All values are set once in the constructor.
 */
using ObreFen.Common;

namespace ObreFen.Service
{
	public class DeviceFileDataContract
	{
		public uint Id { get; }
		public uint FileSize { get; }
		public uint SlotNumber { get; }
		public WeaponType? WeaponType { get; }
		public uint Crc { get; }

		/// <summary>
		/// Argument order differs from property order: the CRC comes before the size.
		/// </summary>
		public DeviceFileDataContract(uint id, uint slotNumber, WeaponType? weaponType, uint crc, uint size)
		{
			Id = id;
			SlotNumber = slotNumber;
			WeaponType = weaponType;
			FileSize = size;
			Crc = crc;
		}
	}
}
