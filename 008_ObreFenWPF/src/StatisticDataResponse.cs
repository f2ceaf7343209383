/*
 * Holds the server reply deserialized from the statistics endpoints. Status, message, club name,
 * club id and token come from JSON, while ResponseResult and IsLoginCanceled are set on the client
 * side.
 */
using ObreFen.Common;
using Newtonsoft.Json;

namespace ObreFen.WPF
{
    [JsonObject(MemberSerialization.OptIn)]
    public class StatisticDataResponse
    {

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The comparison ignores case, and a null Status, as from GenerateFail, makes both this
        /// and IsUnauthorized false.
        /// </summary>
        public bool IsSuccess => string.Compare(Status, "success", true) == 0;

        public bool IsUnauthorized => string.Compare(Status, "unauthorized", true) == 0;

        public bool IsLoginCanceled { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("clubName")]
        public string ClubName { get; set; }

        [JsonProperty("clubId")]
        public string ClubId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        public IResult ResponseResult { get; set; }

        /// <summary>
        /// Builds a reply for failures found locally, such as a lost connection, with only
        /// ResponseResult filled.
        /// </summary>
        public static StatisticDataResponse GenerateFail(string message)
        {
            return new StatisticDataResponse()
            {
                ResponseResult = Result.GenerateFail(message)
            };
        }
    }
}
