/*
 * Contract of stored entities: creation and update times, and a hook for dropping cached related
 * records.
 */
using System;

namespace ObreFen.Data
{
    public interface IBaseDataModel
    {
        DateTime CreateDatetime { get; set; }
        DateTime UpdateDatetime { get; set; }

        void ResetReferencedProperties();
    }
}
