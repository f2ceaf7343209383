/*
 * Stands in for the social publishing libraries Social.Core, VKontakte.Api and Facebook.Api: the
 * request, response and dialog-result types and the receivers the app implements, and the two
 * publishers. The publishers are a plain stand-in for the sign-in and publishing service: no
 * network service is reached, so each publish answers as an unavailable service would, with
 * SocialPublishResult.Error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Social.Core
{
    public enum SocialPublishResult { Success, Error }

    public class SocialPublishResponse
    {
        public SocialPublishResponse(SocialPublishResult result, string message)
        {
            Result = result;
            Message = message;
        }

        public SocialPublishResult Result { get; }
        public string Message { get; }
    }

    public class SocialPublishRequest
    {
        public SocialPublishRequest(string fileName, string filePath, List<string> imageFilePaths) { }
    }

    public class LoginCredentials
    {
        public bool Cancelled { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public static LoginCredentials GenerateCancelled() => new LoginCredentials { Cancelled = true };
        public static LoginCredentials GenerateOk(string userName, string password) => new LoginCredentials { UserName = userName, Password = password };
    }

    public class InputDialogResult
    {
        public bool Cancelled { get; private set; }
        public string Value { get; private set; }

        public static InputDialogResult GenerateCancelled() => new InputDialogResult { Cancelled = true };
        public static InputDialogResult GenerateOk(string value) => new InputDialogResult { Value = value };
    }

    public interface ISocialVisualNotifier { void ShowOkMessage(string title, string message); }
    public interface ISocialLoginReceiver { LoginCredentials ShowLoginDialog(); }
    public interface ISocialGroupIdReceiver { InputDialogResult ShowGroupIdInputDialog(); }
    public interface ISocialTwoFactorCodeReceiver { InputDialogResult ShowTwoFactorInputDialog(bool lastCodeWasInvalid = false); }
    public interface ISocialCommentReceiver { InputDialogResult ShowCommentInputDialog(); }

    public interface ISocialProgressNotifier
    {
        void ShowUploadingIndicator();
        void HideLoadingIndicator();
    }

    public interface ISocialAuthorizationAssistant
    {
        void ShowAuthorizationView(Action cancelledCallback);
        void HideAuthorizationView();
    }

    public class SocialPublishRequestParameters
    {
        public SocialPublishRequestParameters(ISocialVisualNotifier visualNotifier, ISocialLoginReceiver loginReceiver,
            ISocialGroupIdReceiver groupIdReceiver, ISocialTwoFactorCodeReceiver twoFactorCodeReceiver,
            ISocialCommentReceiver commentReceiver, object settings, ISocialProgressNotifier progressNotifier,
            ISocialAuthorizationAssistant authorizationAssistant) { }
    }

    /// <summary>
    /// Shared by both publishers: the service cannot be reached, so every publish fails.
    /// </summary>
    public abstract class SocialPublisherBase
    {
        private readonly string _serviceName;

        protected SocialPublisherBase(string serviceName, SocialPublishRequest request, SocialPublishRequestParameters parameters, WebBrowser browser)
        {
            _serviceName = serviceName;
        }

        public Task<SocialPublishResponse> PublishAsync(Func<SocialPublishRequest> requestFactory, Dispatcher dispatcher)
        {
            return Task.FromResult(new SocialPublishResponse(SocialPublishResult.Error, _serviceName + " is not available"));
        }
    }
}

namespace VKontakte.Api
{
    public class VKontaktePublisher : Social.Core.SocialPublisherBase
    {
        public VKontaktePublisher(Social.Core.SocialPublishRequest request, Social.Core.SocialPublishRequestParameters parameters, WebBrowser browser)
            : base("VKontakte", request, parameters, browser) { }
    }
}

namespace Facebook.Api
{
    public class FacebookPublisher : Social.Core.SocialPublisherBase
    {
        public FacebookPublisher(Social.Core.SocialPublishRequest request, Social.Core.SocialPublishRequestParameters parameters, WebBrowser browser)
            : base("Facebook", request, parameters, browser) { }
    }
}
