/*
 * Keeps the telemetry model (system information, user, UI culture, version, number of starts) in
 * its encrypted file in the application data folder, and the installation's identity beside it.
 * Each initialisation counts one more start. Exceptions are written as text reports into the
 * report folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ObreFen.Common;

namespace ObreFen.Telemetry.Core
{
    public class ApplicationIdentity
    {
        public Boolean IsValid { get; set; }

        public Guid? Id { get; set; }
    }

    public static class TelemetryProvider
    {
        private const String TelemetryFileName = "Telemetry.dat";
        private const String IdentityFileName = "Identity.dat";
        /// <summary>
        /// The lock serialises InitializeTelemetry and GetOrCreateApplicationIdentity, so two
        /// threads cannot read and rewrite the telemetry or identity file at once. ReportException
        /// reads Model and writes its report outside the lock.
        /// </summary>
        private static readonly Object _lock = new Object();

        /// <summary>
        /// Null until InitializeTelemetry has run. ReportException then falls back to the stored
        /// file or an empty model.
        /// </summary>
        public static TelemetrySystemDataModel Model { get; private set; }

        private static String TelemetryFilePath => GetDataFilePath(TelemetryFileName);

        public static void InitializeTelemetry()
        {
            lock (_lock)
            {
                // The previous run's model may be null, and the ?. operators below handle that.
                // Only its start count, IP address and geo-location are carried into the new
                // model.
                var previous = TelemetrySystemDataModel.LoadFromFile(TelemetryFilePath);
                // Example: a stored NumberOfStarts of 4 becomes 5, and with no previous model the
                // count starts at 1. Every other value is read fresh from this run.
                var model = new TelemetrySystemDataModel(DateTime.Now, GetSystemInformation(), Environment.UserName,
                    CultureInfo.CurrentUICulture.Name, VersionHelper.GetAssemblyVersionString())
                {
                    NumberOfStarts = (previous?.NumberOfStarts ?? 0) + 1,
                    IpAddress = previous?.IpAddress,
                    GeoLocation = previous?.GeoLocation
                };
                // The model is saved before Model is published, so Model changes only if the write
                // did not throw.
                model.SerializeToFile(TelemetryFilePath);
                Model = model;
            }
        }

        public static void ReportException(Exception exception)
        {
            // Works before initialisation: it uses the in-memory model, else the stored file, else
            // an empty model.
            var model = Model ?? TelemetrySystemDataModel.LoadFromFile(TelemetryFilePath) ?? new TelemetrySystemDataModel();
            String directory = GetDataFilePath(PathManagerVariables.ReportDirectory);
            Directory.CreateDirectory(directory);
            String s = Environment.NewLine;
            // A timestamp down to milliseconds plus a new GUID keeps report names distinct even
            // within one millisecond. The body is common info with the installation id (Guid.Empty
            // when the identity is unavailable), the exception text and the system information,
            // with blank lines between them.
            File.WriteAllText(Path.Combine(directory, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.txt"),
                model.GetCommonInfo(GetOrCreateApplicationIdentity().Id ?? Guid.Empty) + s + s + exception + s + s + model.GetSystemInformation());
        }

        public static ApplicationIdentity GetOrCreateApplicationIdentity()
        {
            lock (_lock)
            {
                try
                {
                    String path = GetDataFilePath(IdentityFileName);
                    // A missing file and text that does not parse as a GUID both get a new id
                    // written. Once that write succeeds, later runs read back the same id.
                    if (!File.Exists(path) || !Guid.TryParse(File.ReadAllText(path), out Guid id))
                    {
                        id = Guid.NewGuid();
                        File.WriteAllText(path, id.ToString());
                    }

                    return new ApplicationIdentity { IsValid = true, Id = id };
                }
                catch (Exception)
                {
                    // Any failure while reading or writing gives an invalid identity with a null
                    // Id instead of an exception, so ReportException still writes its report.
                    return new ApplicationIdentity();
                }
            }
        }

        private static String GetDataFilePath(String fileName)
        {
            return Path.Combine(PathManager.ObrefenDataDirectory, fileName);
        }

        private static List<CommonSystemInformationGroup> GetSystemInformation()
        {
            // Memory is TotalAvailableMemoryBytes shifted right by 20, which divides by 1,048,576
            // and truncates: 8,589,934,592 bytes gives 8192.
            return new List<CommonSystemInformationGroup>
            {
                Group("Operating system", ("Description", RuntimeInformation.OSDescription),
                    ("Architecture", RuntimeInformation.OSArchitecture.ToString()), ("Machine name", Environment.MachineName)),
                Group("Runtime", ("Framework", RuntimeInformation.FrameworkDescription),
                    ("Process architecture", RuntimeInformation.ProcessArchitecture.ToString())),
                Group("Hardware", ("Processor count", Environment.ProcessorCount.ToString()),
                    ("Memory, MB", (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20).ToString()))
            };
        }

        /// <summary>
        /// Turns the (Name, Value) tuples into the group's items in the given order. With no tuples
        /// the group keeps an empty Items list.
        /// </summary>
        private static CommonSystemInformationGroup Group(String name, params (String Name, String Value)[] items)
        {
            var group = new CommonSystemInformationGroup { GroupName = name };
            foreach (var item in items)
            {
                group.Items.Add(new CommonSystemInformationItem { Name = item.Name, Value = item.Value });
            }

            return group;
        }
    }
}
