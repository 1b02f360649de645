/*
 * Gives subclasses RestSharp clients that call BaseUrl with HTTP Basic credentials from
 * AuthHelper, and builds a CoPilotEnvironmentInfo from the current license. Each
 * GetRestClientWithAuthentication call creates a new client and reads the credentials and BaseUrl
 * at that moment. A later change to ApiBaseUrl therefore affects only clients created afterwards.
 */
using System;
using valdetor.Engine.Licensing;
using valdetor.Engine.StudioApi.Models.Copilot;
using valdetor.Api.Client.Models;
using RestSharp;
using RestSharp.Authenticators;

namespace valdetor.Engine.StudioApi
{
    public class ValdetorApiClient
    {
        /// <summary>
        /// The configured ApiBaseUrl (the one startup sets) wins; the fallback is used only while it is null.
        /// </summary>
        protected static string BaseUrl => valdetor.Studio.Types.CyraNexStaticInfo.ApiBaseUrl ?? "https://api.process-platform.example/";

        public ValdetorApiClient()
        {
        }

        protected static RestClient GetRestClientWithAuthentication()
        {
            return new RestClient(GetRestOptionsWithAuthentication());
        }

        protected static RestClientOptions GetRestOptionsWithAuthentication()
        {
            var authInfo = AuthHelper.GetAuthInfo();
            // A blank username or password stops here with UnauthorizedAccessException, before any
            // client is built or request is sent.
            if (string.IsNullOrWhiteSpace(authInfo.Username) || string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check the license.");
            }

            return new RestClientOptions(BaseUrl)
            {
                Authenticator = new HttpBasicAuthenticator(authInfo.Username, authInfo.Password)
            };
        }

        public static CoPilotEnvironmentInfo GenerateCopilotEnvironmentInfo()
        {
            var license = LicenseHelper.GetCurrentLicense();
            // Only the product name, the source name and the license owner's email are filled.
            // With no current license the email is null.
            return new CoPilotEnvironmentInfo()
            {
                tenant_name = null,
                user_email = null,
                user_name = null,
                product_name = "AiReport",
                source_url = "AiReport",
                license_email = license?.Owner().Email
            };
        }
    }
}
