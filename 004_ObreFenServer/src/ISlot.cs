/*
 * Internal slot contract that adds a check of firmware-dependent properties.
 */
using ObreFen.Common;

namespace ObreFen.Server
{
    internal interface ISlot : ISlotContract
    {
        void ValidateFirmwareDependantProperties();
    }
}
