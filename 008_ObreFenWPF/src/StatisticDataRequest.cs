/*
 * Builds the request bodies sent to the statistics server. Each request object is serialized to
 * JSON by Newtonsoft, encrypted by AesOperation.EncryptString, and StatisticProvider posts that
 * string. Only members marked JsonProperty are written, because every concrete class opts in.
 * SetToken lets the provider put in a fresh token after a re-login without knowing which request
 * it is retrying.
 */
using ObreFen.Common;
using Newtonsoft.Json;

namespace ObreFen.WPF
{
    public abstract class StatisticDataBaseRequest
    {
        public abstract void SetToken(string token);

        /// <summary>
        /// SerializeObject(this) serializes the runtime type, so the derived class's locale, login,
        /// token or statistics fields are included.
        /// </summary>
        public string ToEnctypted()
        {
            var json = JsonConvert.SerializeObject(this);
            var result = AesOperation.EncryptString(json);
            return result;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataLocalizedRequest : StatisticDataBaseRequest
    {
        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Login requests carry credentials rather than a token, so a retried login request is sent
        /// again unchanged.
        /// </summary>
        public override void SetToken(string token)
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataLoginRequest : StatisticDataLocalizedRequest
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataUpdateRequest : StatisticDataLocalizedRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        public override void SetToken(string token)
        {
            this.Token = token;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataStatisticRequest : StatisticDataLocalizedRequest
    {
        [JsonProperty("statistics")]
        public string Statistics { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        public override void SetToken(string token)
        {
            this.Token = token;
        }
    }

    /// <summary>
    /// Derives from the base class directly, so a logout body holds only the token and no locale.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataLogoutRequest : StatisticDataBaseRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        public override void SetToken(string token)
        {
            this.Token = token;
        }
    }
}
