/*
 * Holds a telemetry snapshot of a machine and its user, turns it into readable text, and stores it
 * as a protobuf payload encrypted with TripleDES, written to a file, a byte array or Base64.
 * UpdateGeoLocation checks an IPv4 string, queries the ip-api.com JSON service through
 * GeoLocationModel.GetGeoLocation, and sets IpAddress, GeoLocation and IsValid from the reply.
 * Every save and load path builds its key from the MD5 of the static _hash string, so data from a
 * Serialize method reads back only through the matching Load method while _hash stays the same.
 * Failures in these paths are swallowed and reported as false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using ProtoBuf;

namespace ObreFen.Telemetry.Core
{
    /// <summary>
    /// The ProtoMember numbers are the wire tags protobuf-net writes, so renumbering or reusing one
    /// makes data saved earlier deserialize into the wrong properties.
    /// </summary>
    [ProtoContract]
    public class TelemetrySystemDataModel
    {
        /// <summary>
        /// Leaves every property at its default, giving protobuf-net deserialization a
        /// parameterless constructor to use.
        /// </summary>
        public TelemetrySystemDataModel()
        {
        }

        /// <summary>
        /// IpAddress, GeoLocation and NumberOfStarts are not set here and keep their defaults until
        /// UpdateGeoLocation or a caller assigns them.
        /// </summary>
        public TelemetrySystemDataModel(
            DateTime lastCheckDatetime,
            List<CommonSystemInformationGroup> systemInformation,
            String userName,
            String uICulture,
            string version)
        {
            LastCheckDatetime = lastCheckDatetime;
            SystemInformation = systemInformation;
            UserName = userName;
            UICulture = uICulture;
            IsValid = GeoLocation == null || GeoLocation.IsValid;
            Version = version;
        }

        [ProtoMember(1)]
        public DateTime LastCheckDatetime { get; set; }

        [ProtoMember(2)]
        public List<CommonSystemInformationGroup> SystemInformation { get; set; }

        [ProtoMember(3)]
        public String IpAddress { get; set; }

        [ProtoMember(4)]
        public GeoLocationModel GeoLocation { get; set; }

        [ProtoMember(5)]
        public String UserName { get; set; }

        [ProtoMember(6)]
        public String UICulture { get; set; }

        [ProtoMember(7)]
        public Int32 NumberOfStarts { get; set; }

        [ProtoMember(8)]
        public Boolean IsValid { get; set; }

        [ProtoMember(9)]
        public String Version { get; set; }

        /// <summary>
        /// Each method hashes the UTF-8 bytes of this string with MD5 into a 16-byte TripleDES key,
        /// so changing it makes all previously written data unreadable and every load returns null.
        /// </summary>
        private static String _hash = "YOUR_ENCRYPTION_KEY";

        /// <summary>
        /// Builds one labelled value per line with no trailing newline; null strings such as an
        /// unset IpAddress concatenate as empty, so that line reads just "IP: ".
        /// </summary>
        public String GetCommonInfo(Guid id)
        {
            String s = Environment.NewLine;

            return String.Format("ID: {0}{1}", id, s) +
                   String.Format("Last check: {0:yyyy.MM.dd HH:mm:ss}{1}", LastCheckDatetime, s) +
                   "IP: " + IpAddress + s +
                   "User name: " + UserName + s +
                   "UI culture: " + UICulture + s +
                   String.Format("Number of starts: {0}{1}", NumberOfStarts, s) +
                   "Version: " + Version;
        }

        public String GetSystemInformation()
        {
            // A null list yields null, while an empty list, or groups with no items, yield an
            // empty string.
            if (SystemInformation == null)
            {
                return null;
            }

            String result = "";

            foreach (var sysInfGroup in SystemInformation)
            {
                foreach (var sysInf in sysInfGroup.Items)
                {
                    // Each item gets its own line with the group name repeated, e.g. group "CPU"
                    // with item Cores = 8 gives "CPU -> Cores: 8".
                    result += sysInfGroup.GroupName + " -> " + sysInf.Name + ": " + sysInf.Value + Environment.NewLine;
                }
            }

            return result;
        }

        public void UpdateGeoLocation(String ipAddress)
        {
            // An invalid address returns early, leaving IpAddress, GeoLocation and IsValid as they
            // were, and no network request is made.
            if (!ValidateIPv4(ipAddress))
            {
                return;
            }

            IpAddress = ipAddress;
            // GetGeoLocation returns null on any network or parse failure, and the next line
            // counts a null location as valid, while a reply whose status is not "success" sets
            // IsValid false.
            GeoLocation = GeoLocationModel.GetGeoLocation(ipAddress);
            IsValid = GeoLocation == null || GeoLocation.IsValid;
        }

        public Boolean ValidateIPv4(String ipString)
        {
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            String[] splitValues = ipString.Split('.');

            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => Byte.TryParse(r, out byte tempForParsing));
        }

        public Boolean SerializeToFile(String filePath)
        {
            if (String.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            try
            {
                // ECB with PKCS7 padding needs no stored IV, and the Load methods must use this
                // same key, mode and padding to decrypt.
                var md5 = new MD5CryptoServiceProvider();
                var key = md5.ComputeHash(Encoding.UTF8.GetBytes(_hash));
                md5.Clear();

                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                var transform = tripleDes.CreateEncryptor();
                tripleDes.Clear();

                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // handles out while writing; any exception, including an access error, returns
                // false.
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    using (var cs = new CryptoStream(fs, transform, CryptoStreamMode.Write))
                    {
                        Serializer.Serialize(cs, this);
                        // Closing the CryptoStream writes the final padded block, which completes
                        // the ciphertext.
                        cs.Close();
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Byte[] SerializeToByteArray()
        {
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var key = md5.ComputeHash(Encoding.UTF8.GetBytes(_hash));
                md5.Clear();

                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                var transform = tripleDes.CreateEncryptor();
                tripleDes.Clear();

                Byte[] result = null;

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        Serializer.Serialize(cs, this);
                        cs.Close();

                        // ToArray comes after cs.Close so the final padded block is included;
                        // MemoryStream.ToArray still works after the CryptoStream has closed the
                        // MemoryStream.
                        result = ms.ToArray();
                    }
                }

                return result;
            }
            catch (Exception)
            {
                // SerializeToBase64 relies on this null as the failure signal.
                return null;
            }
        }

        public String SerializeToBase64()
        {
            try
            {
                // When SerializeToByteArray returned null, ToBase64String throws
                // ArgumentNullException, which is caught below, so the failure comes back as null.
                return Convert.ToBase64String(SerializeToByteArray());
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static TelemetrySystemDataModel LoadFromFile(String fileName)
        {
            // File.Exists is false for null, empty or missing paths, so these return null before
            // any key work.
            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var key = md5.ComputeHash(Encoding.UTF8.GetBytes(_hash));
                md5.Clear();

                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                // A wrong key or truncated data usually fails the padding check and throws, which
                // is caught and returned as null.
                var transform = tripleDes.CreateDecryptor();
                tripleDes.Clear();

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (CryptoStream cs = new CryptoStream(fs, transform, CryptoStreamMode.Read))
                    {
                        var model = Serializer.Deserialize<TelemetrySystemDataModel>(cs);
                        cs.Close();

                        return model;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expects output of SerializeToByteArray; null data throws in the MemoryStream constructor
        /// and is returned as null.
        /// </summary>
        public static TelemetrySystemDataModel LoadFromByteArray(Byte[] data)
        {
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var key = md5.ComputeHash(Encoding.UTF8.GetBytes(_hash));
                md5.Clear();

                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                var transform = tripleDes.CreateDecryptor();
                tripleDes.Clear();

                using (var ms = new MemoryStream(data))
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
                    {
                        var model = Serializer.Deserialize<TelemetrySystemDataModel>(cs);
                        cs.Close();

                        return model;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static TelemetrySystemDataModel LoadFromBase64(string data)
        {
            try
            {
                // Malformed or null Base64 throws inside FromBase64String and returns null, the
                // same as a decryption failure.
                return LoadFromByteArray(Convert.FromBase64String(data));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// JsonProperty names map the ip-api JSON keys onto these properties, and the ProtoMember tags
    /// let the model be stored inside TelemetrySystemDataModel.
    /// </summary>
    [ProtoContract]
    public class GeoLocationModel
    {
        [ProtoMember(1)]
        [JsonProperty("status")]
        public String Status { get; set; }

        [ProtoMember(2)]
        [JsonProperty("country")]
        public String Country { get; set; }

        [ProtoMember(3)]
        [JsonProperty("regionName")]
        public String RegionName { get; set; }

        [ProtoMember(4)]
        [JsonProperty("city")]
        public String City { get; set; }

        [ProtoMember(5)]
        [JsonProperty("zip")]
        public String Zip { get; set; }

        [ProtoMember(6)]
        [JsonProperty("lat")]
        public String Lat { get; set; }

        [ProtoMember(7)]
        [JsonProperty("lon")]
        public String Lon { get; set; }

        [ProtoMember(8)]
        [JsonProperty("timezone")]
        public String Timezone { get; set; }

        [ProtoMember(9)]
        [JsonProperty("isp")]
        public String Isp { get; set; }

        /// <summary>
        /// Computed from Status and not a ProtoMember, so it is derived again after loading instead
        /// of being stored.
        /// </summary>
        public Boolean IsValid => Status == "success";

        /// <summary>
        /// Puts one value per line, with country, region and city unlabelled; a null value shows as
        /// an empty line or as a bare label such as "Zip: ".
        /// </summary>
        public override string ToString()
        {
            String s = Environment.NewLine;

            Object[] resData = new object[]
            {
                Country,
                RegionName,
                City,
                "Zip: " + Zip,
                "Lat: " + Lat,
                "Lon: " + Lon,
                "Timezone: " + Timezone,
                "Isp: " + Isp
            };

            return String.Join(s, resData);
        }

        public static GeoLocationModel GetGeoLocation(String ipAddress)
        {
            // The fields query limits the response to the nine properties mapped above, and
            // ipAddress goes into the path unencoded.
            String url = @"http://ip-api.com/json/" + ipAddress +
                         "?fields=status,country,regionName,city,zip,lat,lon,timezone,isp";

            try
            {
                using (WebClient client = new WebClient())
                {
                    // Any network, HTTP or JSON failure returns null, while a reply in which the
                    // service reports its own failure still parses and carries that Status.
                    return JsonConvert.DeserializeObject<GeoLocationModel>(client.DownloadString(url));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
