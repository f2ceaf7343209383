/*
 * Checks three things about telemetry. The model must survive a round trip through a file and
 * through base64, with the file not holding plain text. Two InitializeTelemetry calls must add one
 * start and keep the application identity. Invalid addresses must leave the stored address and
 * geolocation unchanged. The provider tests run with the temporary data folder that
 * TestEnvironment sets when the assembly loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObreFen.Telemetry.Core;
using Xunit;

namespace ObreFen.Tests.Telemetry
{
    public class TelemetryTests
    {
        private static TelemetrySystemDataModel CreateModel()
        {
            var group = new CommonSystemInformationGroup { GroupName = "OS" };
            group.Items.Add(new CommonSystemInformationItem { Name = "Name", Value = "Linux" });
            return new TelemetrySystemDataModel(new DateTime(2024, 5, 6, 7, 8, 9), new List<CommonSystemInformationGroup> { group },
                "operator", "ru-RU", "1.2.3.4")
            {
                NumberOfStarts = 5,
                IpAddress = "10.0.0.1",
                GeoLocation = new GeoLocationModel { Status = "success", City = "Minsk" }
            };
        }

        [Fact]
        public void ModelSurvivesEncryptedFileAndBase64()
        {
            var model = CreateModel();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            Assert.True(model.SerializeToFile(file));
            // The written file must not contain the plain "operator" text given to the model.
            Assert.DoesNotContain("operator", File.ReadAllText(file));

            // Both loaders must give a model equal to the original on the same checks.
            foreach (var loaded in new[] { TelemetrySystemDataModel.LoadFromFile(file), TelemetrySystemDataModel.LoadFromBase64(model.SerializeToBase64()) })
            {
                Assert.Equal(model.GetCommonInfo(Guid.Empty), loaded.GetCommonInfo(Guid.Empty));
                // Each item is formatted as "group -> name: value" followed by a line break.
                Assert.Equal("OS -> Name: Linux" + Environment.NewLine, loaded.GetSystemInformation());
                Assert.True(loaded.GeoLocation.IsValid && loaded.IsValid);
            }

            // Thirteen bytes that are not a serialized model must load as null rather than throw.
            Assert.Null(TelemetrySystemDataModel.LoadFromBase64(Convert.ToBase64String(new byte[13])));
            File.Delete(file);
        }

        [Fact]
        public void InitializeTelemetryCountsStartsAndKeepsIdentity()
        {
            var identity = TelemetryProvider.GetOrCreateApplicationIdentity();
            TelemetryProvider.InitializeTelemetry();
            int starts = TelemetryProvider.Model.NumberOfStarts;
            TelemetryProvider.InitializeTelemetry();

            // Each InitializeTelemetry call adds exactly one start, so two calls differ by one.
            Assert.Equal(starts + 1, TelemetryProvider.Model.NumberOfStarts);
            Assert.Equal(Environment.UserName, TelemetryProvider.Model.UserName);
            Assert.True(identity.IsValid);
            // A second call returns the stored identity instead of making a new one.
            Assert.Equal(identity.Id, TelemetryProvider.GetOrCreateApplicationIdentity().Id);
        }

        /// <summary>
        /// A null address, one with only three parts, and one with a part over 255 must each be
        /// ignored.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("10.0.0")]
        [InlineData("10.0.0.256")]
        public void UpdateGeoLocationLeavesInvalidAddress(string ipAddress)
        {
            var model = CreateModel();
            model.UpdateGeoLocation(ipAddress);
            Assert.Equal("10.0.0.1", model.IpAddress);
            Assert.Equal("Minsk", model.GeoLocation.City);
        }
    }
}
