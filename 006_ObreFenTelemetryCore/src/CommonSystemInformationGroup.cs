/*
 * A named group of system information entries (operating system, runtime, hardware) kept in the
 * telemetry model.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace ObreFen.Telemetry.Core
{
    [ProtoContract]
    public class CommonSystemInformationGroup
    {
        [ProtoMember(1)]
        public String GroupName { get; set; }

        [ProtoMember(2)]
        public List<CommonSystemInformationItem> Items { get; set; } = new List<CommonSystemInformationItem>();
    }

    [ProtoContract]
    public class CommonSystemInformationItem
    {
        [ProtoMember(1)]
        public String Name { get; set; }

        [ProtoMember(2)]
        public String Value { get; set; }
    }
}
