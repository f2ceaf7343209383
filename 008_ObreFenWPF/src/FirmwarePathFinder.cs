/*
 * Remembers the firmware file chosen for each kind of slot (protocol version, slot type, device
 * type index and slot device id) in a JSON file in the data folder, and tells every slot view
 * model when a path changes so slots of the same kind show it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class FirmwarePathFinder
    {
        private static readonly string FilePath = Path.Combine(PathManager.ObrefenDataDirectory, "FirmwarePaths.json");
        private static Dictionary<string, string> _paths;

        public static event Action ModelChanged;

        private static Dictionary<string, string> Paths => _paths ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        private static string Key(ProtocolVersion version, LogicalSlotType slotType, short deviceTypeIndex, object slotDeviceId) => $"{version}|{slotType}|{deviceTypeIndex}|{slotDeviceId}";

        public static string FindForSlot(ProtocolVersion version, LogicalSlotType slotType, short deviceTypeIndex, object slotDeviceId)
        {
            lock (FilePath)
            {
                return Paths.TryGetValue(Key(version, slotType, deviceTypeIndex, slotDeviceId), out var path) ? path : null;
            }
        }

        public static void SaveForSlot(ProtocolVersion version, LogicalSlotType slotType, short deviceTypeIndex, object slotDeviceId, string path)
        {
            lock (FilePath)
            {
                Paths[Key(version, slotType, deviceTypeIndex, slotDeviceId)] = path;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Paths));
            }
            ModelChanged?.Invoke();
        }
    }
}
