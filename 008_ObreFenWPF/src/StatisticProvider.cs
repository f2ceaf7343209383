/*
 * Exports a finished game's statistics either to a local file chosen in a save dialog or to a
 * statistics web service. Both paths build the same GameStaticticData tree, serialize it, hash
 * that JSON with a fixed salt, then serialize again with the hash embedded. The server path runs
 * on a background task. It asks for consent, then logs in, using the club id and encrypted token
 * stored in SettingsModel if both can be read and otherwise an interactive login loop. It then
 * posts an update request and the statistics. Every post goes through PostData, which encrypts the
 * request into a form field; on an unauthorized reply it logs in again and retries with the new
 * token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.Telemetry.Core;
using ObreFen.UpdateProvider.Core;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ObreFen.WPF
{
    public static class StatisticProvider
    {
        /// <summary>
        /// Writes indented JSON rather than the compact form sent to the server. Because the hash
        /// is taken over the JSON text, the file and the server copies carry different
        /// SecurityIdentifier values.
        /// </summary>
        public static void ExportToFile(GameStatisticViewModel model)
        {
            if (model == null)
            {
                return;
            }

            // The result is ignored: with no valid stored club id, clubId stays Guid.Empty and the
            // file is still written.
            TryGetClubId(out Guid clubId);

            var desktopDirectory = PathManager.GetDesktopDirectory();
            var statisticFileName = PathManager.GetJsonStatisticFileName(model.GameStartTime);
            var statisticFilePath = GetFilePath(desktopDirectory, statisticFileName);
            // A null path means the save dialog was canceled, so nothing is written.
            if (statisticFilePath == null)
            {
                return;
            }

            var json = GetStatisticJson(model, clubId, Formatting.Indented);
            // A null value means building or serializing the model threw. The message box then
            // shows the target path as its text under the error caption.
            if (json == null)
            {
                MessageBox.Show(statisticFilePath, LocalizationHelper.GetTitleByKey("StatisticProvider.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            File.WriteAllText(statisticFilePath, json, Encoding.UTF8);
            // Opens Explorer with the new file selected.
            Process.Start("explorer.exe", " /select, " + statisticFilePath);
        }

        /// <summary>
        /// Returns at once, and all work runs inside Task.Run. Dialogs therefore go through
        /// visualNotificator and loginReceiver rather than being shown directly. When autoExport is
        /// true, the consent prompt is skipped.
        /// </summary>
        public static void ExportToServer(GameStatisticViewModel model, System.Globalization.CultureInfo cultureInfo, IProgressNotifyModel progress, IVisualNotificator visualNotificator, ILoginReceiver loginReceiver, IObreFenService service, bool autoExport)
        {
            Task.Run(async () =>
            {
                if (!autoExport)
                {
                    var showFirstPersonalDataWarningCaptionText = LocalizationHelper.GetTitleByKey("StatisticProvider.AgreementToTransferPersonalDataTitle");
                    var showFirstPersonalDataWarningMessageText = LocalizationHelper.GetTitleByKey("StatisticProvider.AgreementToTransferPersonalDataMessage");
                    var showFirstPersonalDataWarningYesText = LocalizationHelper.GetTitleByKey("Common.Continue");
                    var showFirstPersonalDataWarningCancelText = LocalizationHelper.GetTitleByKey("Common.Cancel");
                    var showFirstPersonalDataWarningMessage = new YesNoDialogModel(showFirstPersonalDataWarningCaptionText, showFirstPersonalDataWarningMessageText, showFirstPersonalDataWarningYesText, showFirstPersonalDataWarningCancelText);
                    // The user's answer overwrites autoExport, so the same flag decides below
                    // whether sending goes ahead.
                    autoExport = visualNotificator.ShowYesNoMessage(showFirstPersonalDataWarningMessage) == YesNoDialogResult.Yes;
                }

                var caption = LocalizationHelper.GetTitleByKey("StatisticProvider.SendingStatistics");
                // A declined consent ends here with a cancellation message, before any login or
                // network call.
                if (!autoExport)
                {
                    visualNotificator.ShowOkMessage(caption, LocalizationHelper.GetTitleByKey("StatisticProvider.StatisticsSendingCanceled"));
                    return;
                }

                var clubId = Guid.Empty;
                var identitySalt = GetIdentitySalt();
                var token = string.Empty;
                var exportModel = new ExportModel(identitySalt, cultureInfo, progress, visualNotificator, loginReceiver);
                // Fails only when no stored credentials are usable and the user closes the login
                // dialog; the login loop already reported any server errors.
                if (!Login(exportModel, out clubId, out token))
                {
                    return;
                }


                // SendStatisticData blocks this task while it runs, including any re-login prompts
                // it triggers, so the indicator brackets the whole send.
                progress.ShowLoadingIndicator();
                var sendStatisticResult = SendStatisticData(model, clubId, token, exportModel);
                progress.HideLoadingIndicator();

                // The export time is recorded only after the server accepted the statistics, using
                // local DateTime.Now.
                if (sendStatisticResult.Ok)
                {
                    await service.SaveGameStatisticExportTime(model.GameId, DateTime.Now);
                }

                // Shown in both outcomes: the success text, the server's message, or the generic
                // failure text.
                visualNotificator.ShowOkMessage(caption, sendStatisticResult.Message);
            });
        }

        /// <summary>
        /// Checks local settings only and makes no server call. The stored token must decrypt to a
        /// non-empty string under the key combined with the current identity salt.
        /// </summary>
        public static bool IsLoggedIn()
        {
            var identitySalt = GetIdentitySalt();
            return TryGetClubId(out Guid clubId) && TryGetGameServerToken(out string gameServerToken, identitySalt);
        }

        /// <summary>
        /// Fast path: if a club id parses and a token decrypts, both are returned without
        /// prompting. Otherwise the interactive loop runs, and on success both values are read back
        /// from the settings that LoginInner just saved.
        /// </summary>
        private static bool Login(ExportModel exportModel, out Guid clubId, out string gameServerToken)
        {
            gameServerToken = string.Empty;
            if (!TryGetClubId(out clubId) || !TryGetGameServerToken(out gameServerToken, exportModel.IdentitySalt))
            {
                // Passing a failure with an empty message means a canceled dialog reports failure
                // here.
                var result = Login(Result.GenerateFail(string.Empty), exportModel);
                if (result.Ok)
                {
                    clubId = GetClubId();
                    gameServerToken = GetGameServerToken(exportModel.IdentitySalt);
                }

                return result.Ok;
            }

            return true;
        }

        /// <summary>
        /// The loop shows the loading indicator before each attempt and returns on success without
        /// hiding it, so this entry point hides it afterwards.
        /// </summary>
        public static bool Login(System.Globalization.CultureInfo cultureInfo, IProgressNotifyModel progress, IVisualNotificator visualNotificator, ILoginReceiver loginReceiver)
        {
            var exportModel = new ExportModel(GetIdentitySalt(), cultureInfo, progress, visualNotificator, loginReceiver);
            var result = Login(exportModel, out Guid clubId, out string token);
            progress.HideLoadingIndicator();
            return result;
        }

        /// <summary>
        /// Decrypts the stored token with the current identity salt and passes it on. If nothing
        /// decrypts, the value passed is whatever TryGetGameServerToken left, which may be null.
        /// </summary>
        public static void Logout()
        {
            var identitySalt = GetGameServerToken(GetIdentitySalt());
            Logout(identitySalt);
        }

        /// <summary>
        /// Repeats the login dialog until the server accepts the credentials or the user closes the
        /// dialog. loginCredentials starts non-null only so the loop is entered. On cancel,
        /// sourceResult is returned, so a caller such as PostData keeps the failure it started
        /// with.
        /// </summary>
        private static IResult Login(IResult sourceResult, ExportModel exportModel)
        {
            GameServerLoginCredentials loginCredentials = new GameServerLoginCredentials();
            IResult loginResult = Result.GenerateFail(string.Empty);
            while (loginCredentials != null && !loginResult.Ok)
            {
                exportModel.ProgressNotifyModel.HideLoadingIndicator();
                var caption = LocalizationHelper.GetTitleByKey("StatisticProvider.SignInToGameServer");
                loginCredentials = exportModel.ILoginReceiver.ShowLoginDialog(caption);
                if (loginCredentials == null)
                {
                    return sourceResult;
                }

                exportModel.ProgressNotifyModel.ShowLoadingIndicator();
                loginResult = LoginInner(loginCredentials, exportModel.IdentitySalt, exportModel);
                // After a failed attempt, the indicator is hidden and the error is shown with the
                // sync variant before the dialog opens again.
                if (!loginResult.Ok)
                {
                    exportModel.ProgressNotifyModel.HideLoadingIndicator();
                    exportModel.VisualNotificator.ShowOkMessageSync(LocalizationHelper.GetTitleByKey("StatisticProvider.Error"), loginResult.Message);
                    continue;
                }

                return Result.GenerateSuccess();
            }

            return sourceResult;
        }

        /// <summary>
        /// Empty user name or password fails locally with a prompt text and sends no request.
        /// </summary>
        private static IResult LoginInner(GameServerLoginCredentials loginCredentials, string identitySalt, ExportModel exportModel)
        {
            if (string.IsNullOrEmpty(loginCredentials.UserName) || string.IsNullOrEmpty(loginCredentials.Password))
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("StatisticProvider.EnterYourLoginAndPassword"));
            }

            var dataResponse = LoginSync(loginCredentials.UserName, loginCredentials.Password, exportModel);
            // On success, club id, club name and the encrypted token are persisted. The club id is
            // stored as the server's text, and TryGetClubId later accepts it only if it parses as
            // a Guid.
            if (dataResponse.ResponseResult.Ok)
            {
                var result = Guid.TryParse(dataResponse.ClubId, out Guid clubId);
                var token = dataResponse.Token;
                SettingsModel.Instance.ClubId = dataResponse.ClubId;
                SettingsModel.Instance.ClubName = dataResponse.ClubName;
                // The token is encrypted with the fixed key plus the identity salt, so it can only
                // be read back with the same application identity.
                SettingsModel.Instance.GameServerToken = StringCipher.Encrypt(token, _gameServerTokenKey + identitySalt);
                SettingsModel.Instance.SaveChanges();
            }

            return dataResponse.ResponseResult;
        }

        /// <summary>
        /// First posts an update request. If it succeeds, the stored club name is refreshed. If it
        /// fails, the statistics are still sent. The statistics go as compact JSON inside a second
        /// encrypted request.
        /// </summary>
        private static IResult SendStatisticData(GameStatisticViewModel model, Guid clubId, string token, ExportModel exportModel)
        {
            var updateRequest = new StatisticDataUpdateRequest()
            {
                Token = token,
                Locale = exportModel.CultureInfo.Name
            };

            var updateResponse = PostData("updates", updateRequest, exportModel);
            if (updateResponse != null && updateResponse.IsSuccess)
            {
                SettingsModel.Instance.ClubName = updateResponse.ClubName;
                SettingsModel.Instance.SaveChanges();
            }

            var statisticJson = GetStatisticJson(model, clubId);
            if (statisticJson == null)
            {
                return Result.GenerateFail(LocalizationHelper.GetTitleByKey("StatisticProvider.CannotSendStatistics"));
            }

            var statsRequest = new StatisticDataStatisticRequest()
            {
                Token = token,
                Locale = exportModel.CultureInfo.Name,
                Statistics = statisticJson
            };

            var statisticDataResponse = PostData("statistics", statsRequest, exportModel);
            if (statisticDataResponse != null && statisticDataResponse.IsSuccess)
            {
                return Result.GenerateSuccess(LocalizationHelper.GetTitleByKey("StatisticProvider.StatisticsSuccessullySent"));
            }

            // A null response means the transport returned nothing, so the generic text is used;
            // otherwise the server's own message is passed on.
            return Result.GenerateFail(statisticDataResponse == null ? LocalizationHelper.GetTitleByKey("StatisticProvider.CannotSendStatistics") : statisticDataResponse.Message);
        }

        /// <summary>
        /// The unauthorized check is skipped, so an expired token never opens a login dialog. That
        /// also means the null ExportModel is never used. Local settings are cleared whatever the
        /// server answers.
        /// </summary>
        private static void Logout(string token)
        {
            var logoutRequest = new StatisticDataLogoutRequest()
            {
                Token = token
            };

            PostData("logout", logoutRequest, null, true);
            SettingsModel.Instance.ClubId = string.Empty;
            SettingsModel.Instance.ClubName = string.Empty;
            SettingsModel.Instance.GameServerToken = string.Empty;
            SettingsModel.Instance.SaveChanges();
        }

        /// <summary>
        /// Returns null when no response text arrived. On an unauthorized reply, unless that check
        /// is skipped, it runs the interactive login. On success it puts the new token into the
        /// same request and posts it again recursively, so a retry can prompt once more. If the
        /// login is canceled, the unauthorized response is returned with its ResponseResult
        /// replaced by the login result.
        /// </summary>
        private static StatisticDataResponse PostData(string path, StatisticDataBaseRequest request, ExportModel exportModel, bool ignoreUnUnauthorized = false)
        {
            var json = PostDataInner(path, request);
            if (json == null)
            {
                return null;
            }

            var response = JsonConvert.DeserializeObject<StatisticDataResponse>(json);
            if (!ignoreUnUnauthorized && response.IsUnauthorized)
            {
                var result = Login(response.ResponseResult, exportModel);
                response.ResponseResult = result;
                if (result.Ok)
                {
                    request.SetToken(GetGameServerToken(exportModel.IdentitySalt));
                    return PostData(path, request, exportModel);
                }
            }

            return response;
        }

        /// <summary>
        /// Waits a fixed 500 ms before every post. It then sends one multipart form field named
        /// "data" holding the encrypted request JSON to _baseUrl plus "/" plus path plus "/", for
        /// example "/updates/".
        /// </summary>
        private static string PostDataInner(string path, StatisticDataBaseRequest request)
        {
            Thread.Sleep(500);
            string url = _baseUrl + "/" + path + "/";

            Dictionary<string, object> d = new Dictionary<string, object>()
            {
                { "data", request.ToEnctypted() }
            };

            return FormUpload.MultipartFormDataPostString(url, "", d);
        }
        /// <summary>
        /// Serializes twice: the first pass, with an empty SecurityIdentifier, is hashed together
        /// with _salt. The hash is stored in the model and the second pass is returned. Both passes
        /// use the same formatting. Any exception while building or serializing yields null.
        /// </summary>
        private static string GetStatisticJson(GameStatisticViewModel model, Guid clubId, Formatting formatting = Formatting.None)
        {
            try
            {
                var dataModel = GetDataModel(model, clubId);
                var modelJson = JsonConvert.SerializeObject(dataModel, formatting);
                dataModel.SecurityIdentifier = GetHashSha256(modelJson, _salt);
                var result = JsonConvert.SerializeObject(dataModel, formatting);
                return result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the telemetry application identity as a per-installation suffix for the token key.
        /// An invalid identity gives an empty string; a valid one with no Id gives null.
        /// </summary>
        private static string GetIdentitySalt()
        {
            var applicationIdentity = TelemetryProvider.GetOrCreateApplicationIdentity();
            return !applicationIdentity.IsValid ? "" : applicationIdentity.Id?.ToString();
        }

        /// <summary>
        /// An empty stored value returns false without trying to decrypt. Otherwise success means
        /// the decrypted text is non-empty.
        /// </summary>
        private static bool TryGetGameServerToken(out string token, string identitySalt)
        {
            token = null;
            var encryptedToken = SettingsModel.Instance.GameServerToken;
            if (string.IsNullOrEmpty(encryptedToken))
            {
                return false;
            }

            token = StringCipher.TryDecrypt(encryptedToken, _gameServerTokenKey + identitySalt);
            return !string.IsNullOrEmpty(token);
        }

        private static string GetGameServerToken(string identitySalt)
        {
            TryGetGameServerToken(out string gameServerToken, identitySalt);
            return gameServerToken;
        }

        /// <summary>
        /// Succeeds only when the stored club id text parses as a Guid.
        /// </summary>
        private static bool TryGetClubId(out Guid clubId)
        {
            return Guid.TryParse(SettingsModel.Instance.ClubId, out clubId);
        }

        private static Guid GetClubId()
        {
            TryGetClubId(out Guid clubId);
            return clubId;
        }

        /// <summary>
        /// Posts the credentials to the "club" path and turns the status into ResponseResult:
        /// success, or a failure carrying the server's message. A missing response or any exception
        /// becomes the connection-error text.
        /// </summary>
        private static StatisticDataResponse LoginSync(string userName, string password, ExportModel exportModel)
        {
            try
            {
                var loginRequest = new StatisticDataLoginRequest()
                {
                    Login = userName,
                    Password = password,
                    Locale = exportModel.CultureInfo.Name
                };

                var response = PostData("club", loginRequest, exportModel);
                if (response == null)
                {
                    return StatisticDataResponse.GenerateFail(LocalizationHelper.GetTitleByKey("StatisticProvider.ServerConnectionError"));
                }

                response.ResponseResult = response.IsSuccess
                    ? Result.GenerateSuccess()
                    : Result.GenerateFail(response.Message);

                return response;
            }
            catch (Exception ex)
            {
                return StatisticDataResponse.GenerateFail(LocalizationHelper.GetTitleByKey("StatisticProvider.ServerConnectionError"));
            }
        }

        /// <summary>
        /// Returns null unless the dialog returns true, so both cancel and a null result count as
        /// no file.
        /// </summary>
        public static string GetFilePath(string initialDirectory, string fileName)
        {
            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".lwa",
                FileName = fileName,
                InitialDirectory = initialDirectory,
                Filter = "Obrefen Statistic Files (*.lwa)|*.lwa"
            };

            bool? result = saveFileDialog.ShowDialog();
            if (result != true)
            {
                return null;
            }

            return saveFileDialog.FileName;
        }

        /// <summary>
        /// The salt is appended after the text, the UTF-8 bytes are hashed, and each of the 32
        /// bytes becomes two lowercase hex digits, giving 64 characters; for example, byte 10
        /// becomes "0a".
        /// </summary>
        public static string GetHashSha256(string text, string salt)
        {
            text = text + salt;

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hash = sha256.ComputeHash(bytes);
            string hashString = string.Empty;
            foreach (byte x in hash)
            {
                hashString += string.Format("{0:x2}", x);
            }

            return hashString;
        }

        /// <summary>
        /// Walks the teams and then each team's devices, one player per device. Every value passes
        /// through GetString, so none of the resulting strings is null. A missing PlayerRole gives
        /// an empty role name.
        /// </summary>
        private static GameStaticticData GetDataModel(GameStatisticViewModel model, Guid clubId)
        {
            var gameModel = model;
            var clubIdText = clubId.ToString();

            var teamsList = new List<GameStaticticTeamData>();
            foreach (var team in gameModel.TeamsStatisticList)
            {
                var playerList = new List<GameStaticticPlayerData>();
                foreach (var device in team.DevicesStatistic)
                {
                    // Each weapon is turned into text by GetString before it is wrapped.
                    var weapons = device.Weapons.Select(w => new GameStaticticWeaponData(GetString(w))).ToList();
                    var player = new GameStaticticPlayerData(GetString(device.PlayerGameName),
                        GetString(device.PlayerGameNickName), GetString(device.PlayerPhoneNumber),
                        GetString(device.PlayerRole?.DisplayName),
                        weapons, GetString(device.RatePoints), GetString(device.DeathsCount), GetString(device.FragsCount),
                        GetString(device.TeammateKillsCount), GetString(device.HitsCount),
                        GetString(device.RevivalsCount),
                        GetString(device.DeviceCapturingsCount),
                        GetString(device.Accuracy),
                        GetString(device.ShotsCount),
                        GetString(device.WoundsCount),
                        GetString(device.TreatmentsCount),
                        GetString(device.MaxFragSeries));
                    playerList.Add(player);
                }

                var teamData = new GameStaticticTeamData(GetString(team.Name), GetString(team.Color),
                    GetString(team.IsWinner),
                    GetString(team.RatePoints), GetString(team.DeathsCount), GetString(team.FragsCount),
                    GetString(team.TeammateKillsCount), GetString(team.HitsCount), GetString(team.RevivalsCount),
                    GetString(team.DeviceCapturingsCount), GetString(team.TreatmentsCount),
                    playerList);
                teamsList.Add(teamData);
            }

            var dataModel = new GameStaticticData(
                GetString(clubIdText), GetString(gameModel.GameId), GetString(gameModel.ScenarioName),
                GetString(gameModel.ScenarioTypeName), GetString(gameModel.GameStartTime),
                GetString(gameModel.GameDuration),
                GetString(gameModel.FriendlyFireMode), GetString(gameModel.IRSensorMode),
                GetString(gameModel.BackgroundBrightness),
                GetString(gameModel.DamageGlowColor), GetString(gameModel.RestoreCatridgesOnRespawn),
                GetString(gameModel.VampireMode),
                GetString(gameModel.TeamsStatisticList?.Count), GetString(gameModel.DeathPoints),
                GetString(gameModel.FragPoints),
                GetString(gameModel.KillTeammatePoints), GetString(gameModel.HitPoints), GetString(gameModel.RevivePoints),
                GetString(gameModel.FlagSetPoints), GetString(gameModel.DeviceCapturingPoints),
                GetString(gameModel.DeviceDestroyPoints),
                GetString(gameModel.DeviceKeepingPoints), GetString(gameModel.GameFinishCondition), teamsList);
            return dataModel;
        }

        /// <summary>
        /// Turns a model value into its export text. An enum becomes its member name, or empty when
        /// GetName finds none. A decimal keeps at most two decimals, so 3.5 gives "3.5" and 5 gives
        /// "5". A DateTime uses year.month.day time order. A TimeSpan uses hours, minutes and
        /// seconds only, so 1 day 2 hours 5 minutes gives "02:05:00". null gives empty. Format
        /// calls use the current culture, so decimal and time separators follow it; only the
        /// TimeSpan colons are quoted literals.
        /// </summary>
        private static string GetString(object obj)
        {
            switch (obj)
            {
                case Enum myEnum:
                    return Enum.GetName(obj.GetType(), myEnum) ?? string.Empty;
                case decimal @decimal:
                    return @decimal.ToString("0.##");
                case DateTime dateTime:
                    return dateTime.ToString("yyyy.MM.dd HH:mm:ss");
                case TimeSpan timeSpan:
                    return timeSpan.ToString("hh':'mm':'ss");
                default:
                    return obj?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Appended to the statistics JSON before hashing.
        /// </summary>
        private static string _salt = "YOUR_STATISTIC_SALT";
        private static string _baseUrl = "https://statistics.example/api";
        /// <summary>
        /// Combined with the identity salt to form the key for encrypting and decrypting the stored
        /// token.
        /// </summary>
        private static string _gameServerTokenKey = "YOUR_GAME_SERVER_TOKEN_KEY";

        /// <summary>
        /// Bundles the per-export context so that a re-login deep inside PostData can show dialogs,
        /// toggle the indicator and rebuild the token key. It is set once in the constructor and
        /// never changed.
        /// </summary>
        private class ExportModel
        {
            public ExportModel(string identitySalt, System.Globalization.CultureInfo cultureInfo, IProgressNotifyModel progressNotifyModel, IVisualNotificator visualNotificator, ILoginReceiver iLoginReceiver)
            {
                IdentitySalt = identitySalt;
                CultureInfo = cultureInfo;
                ProgressNotifyModel = progressNotifyModel;
                VisualNotificator = visualNotificator;
                ILoginReceiver = iLoginReceiver;
            }

            public string IdentitySalt { get; }

            public System.Globalization.CultureInfo CultureInfo { get; }

            public IProgressNotifyModel ProgressNotifyModel { get; }

            public IVisualNotificator VisualNotificator { get; }

            public ILoginReceiver ILoginReceiver { get; }
        }
    }
}
