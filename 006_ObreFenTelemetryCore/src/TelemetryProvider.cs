/*
 * Keeps the telemetry model (system information, user, UI culture, version, number of starts) in
 * its encrypted file in the application data folder, and the installation's identity beside it.
 * Each initialisation counts one more start. Only where the settings below point them does it ask
 * for the public IP address (whose geo location the model then looks up) and upload the model as
 * base64. Exceptions are written as text reports into the report folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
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
        private static readonly Object _lock = new Object();

        /// <summary>Answers the caller's public IP address as plain text; null: no look-up.</summary>
        public static String IpAddressUrl { get; set; }

        /// <summary>Takes the model as base64 by POST, with UploadKey in the UploadKeyHeaderName header; null: no upload.</summary>
        public static String UploadUrl { get; set; }

        public static String UploadKeyHeaderName { get; set; }

        public static String UploadKey { get; set; }

        public static TelemetrySystemDataModel Model { get; private set; }

        private static String TelemetryFilePath => GetDataFilePath(TelemetryFileName);

        public static void InitializeTelemetry()
        {
            TelemetrySystemDataModel model;
            lock (_lock)
            {
                var previous = TelemetrySystemDataModel.LoadFromFile(TelemetryFilePath);
                model = new TelemetrySystemDataModel(DateTime.Now, GetSystemInformation(), Environment.UserName,
                    CultureInfo.CurrentUICulture.Name, VersionHelper.GetAssemblyVersionString())
                {
                    NumberOfStarts = (previous?.NumberOfStarts ?? 0) + 1,
                    IpAddress = previous?.IpAddress,
                    GeoLocation = previous?.GeoLocation
                };
                model.SerializeToFile(TelemetryFilePath);
                Model = model;
            }

            if (IpAddressUrl != null)
            {
                model.UpdateGeoLocation(Send(client => client.GetStringAsync(IpAddressUrl).Result)?.Trim());
                lock (_lock)
                {
                    model.SerializeToFile(TelemetryFilePath);
                }
            }

            if (UploadUrl != null)
            {
                Send(client =>
                {
                    if (UploadKeyHeaderName != null)
                    {
                        client.DefaultRequestHeaders.Add(UploadKeyHeaderName, UploadKey);
                    }

                    return client.PostAsync(UploadUrl, new StringContent(model.SerializeToBase64())).Result.IsSuccessStatusCode.ToString();
                });
            }
        }

        public static void ReportException(Exception exception)
        {
            var model = Model ?? TelemetrySystemDataModel.LoadFromFile(TelemetryFilePath) ?? new TelemetrySystemDataModel();
            String directory = GetDataFilePath(PathManagerVariables.ReportDirectory);
            Directory.CreateDirectory(directory);
            String s = Environment.NewLine;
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
                    if (!File.Exists(path) || !Guid.TryParse(File.ReadAllText(path), out Guid id))
                    {
                        id = Guid.NewGuid();
                        File.WriteAllText(path, id.ToString());
                    }

                    return new ApplicationIdentity { IsValid = true, Id = id };
                }
                catch (Exception)
                {
                    return new ApplicationIdentity();
                }
            }
        }

        private static String GetDataFilePath(String fileName)
        {
            return Path.Combine(PathManager.ObrefenDataDirectory, fileName);
        }

        private static String Send(Func<HttpClient, String> request)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    return request(client);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static List<CommonSystemInformationGroup> GetSystemInformation()
        {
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
