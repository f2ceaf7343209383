/*
 * Checks the identity rules in ObreFen.Common. Endpoints are equal by value, MAC addresses are
 * compared on their first six bytes, protocol versions must map to and from codes with distinct
 * ports and a fixed order, and a device type must resolve from its wire index and place itself in
 * the physical and logical type tree.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using ObreFen.Common;
using Xunit;

namespace ObreFen.Tests.Common
{
    public class IdentityTests
    {
        [Theory]
        [InlineData("127.0.0.1", 5000, "127.0.0.1", 5000, true)]
        [InlineData("127.0.0.1", 5000, "127.0.0.1", 5001, false)]
        [InlineData("127.0.0.1", 5000, "127.0.0.2", 5000, false)]
        public void EndPointsMatchOnAddressAndPort(string a, int aPort, string b, int bPort, bool equal)
        {
            // Two separately built endpoints are equal only when both the address and the port
            // match.
            Assert.Equal(equal, new IPEndPointComparer().Equals(new IPEndPoint(IPAddress.Parse(a), aPort), new IPEndPoint(IPAddress.Parse(b), bPort)));
        }

        [Theory]
        [InlineData("010203040506", "0102030405060708", true)]
        [InlineData("010203040506", "010203040507", false)]
        [InlineData("010203040506", null, false)]
        public void PhysicalAddressesMatchOnFirstSixBytes(string a, string b, bool equal)
        {
            // An 8-byte address matches its 6-byte prefix, and a null second address gives false
            // rather than an exception.
            Assert.Equal(equal, ServerPhysicalAddressComparer.Default.Equals(PhysicalAddress.Parse(a), b == null ? null : PhysicalAddress.Parse(b)));
        }

        [Fact]
        public void ProtocolVersionsParseFromCodeAndOrder()
        {
            foreach (var version in ProtocolVersion.AvailableVersions)
            {
                // The explicit uint conversion gives a version's code, and FindByCode must map
                // that code back to the same version.
                Assert.Equal(version, ProtocolVersion.FindByCode((uint)version));
            }
            Assert.Null(ProtocolVersion.FindByCode(0xFFFF));
            // The number of distinct ports must equal the number of versions, so no two versions
            // share a port.
            Assert.Equal(ProtocolVersion.AvailableVersions.Length, new System.Collections.Generic.HashSet<int>(Array.ConvertAll(ProtocolVersion.AvailableVersions, x => x.Port)).Count);
            // V11_1 orders after V11 and before V11_15.
            Assert.True(ProtocolVersion.V10 < ProtocolVersion.V11 && ProtocolVersion.V11_1 >= ProtocolVersion.V11 && ProtocolVersion.V11_1 < ProtocolVersion.V11_15);
            // ToShortString keeps major, minor and build, and drops the revision.
            Assert.Equal("1.2.3", new Version(1, 2, 3, 4).ToShortString());
        }

        [Fact]
        public void DeviceTypesResolveFromWireAndTree()
        {
            // Casting a wire index returns the shared DeviceType instance, and an index with no
            // type gives Undefined rather than throwing.
            var flag = (DeviceType)DeviceType.DigitalFlag.Index;
            Assert.Same(DeviceType.DigitalFlag, flag);
            Assert.Same(DeviceType.Undefined, (DeviceType)(short)0x7777);
            // CapturePoint is DigitalFlag's first logical device, has Index 1, and DigitalFlag is
            // its nearest physical parent. Its physical type is FieldDevice, while Complex is not
            // a FieldDevice.
            var capturePoint = flag.LogicalDevices[0];
            Assert.Same(DeviceType.CapturePoint, capturePoint);
            Assert.Equal(1, capturePoint.Index);
            Assert.Same(flag, capturePoint.GetNearestPhysicalParent());
            Assert.True(capturePoint.IsOfPhysicalType(DeviceType.FieldDevice) && capturePoint.IsOfLogicalType(DeviceType.CapturePoint));
            Assert.False(capturePoint.IsOfPhysicalType(DeviceType.CapturePoint) || DeviceType.BattleBase.IsOfLogicalType(DeviceType.CapturePoint));
            Assert.False(DeviceType.Complex.IsOfPhysicalType(DeviceType.FieldDevice));
        }
    }
}
