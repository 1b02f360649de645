using valdetor.Api.Dto.Copilot;
using valdetor.Authorization;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

namespace valdetor.Api.Client;

/// <summary>
/// Fetches the valdetor-controlled copilot assistants from the API, with the licence credentials,
/// the same way GlobalTemplatesClient fetches the global templates.
/// </summary>
public static class MindizeCopilotAssistantsClient
{
    /// <summary>
    /// Set at startup from the API base URL setting.
    /// </summary>
    public static string BaseUrl { get; set; } = "http://127.0.0.1/";

    public static ServiceReturn<ValdetorCopilotAssistant[]> GetMindizeCopilotAssistants()
    {
        try
        {
            var authInfo = AuthHelper.GetAuthInfo(null, null);
            if (string.IsNullOrWhiteSpace(authInfo.Username) ||
                string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check the license.");
            }

            var restClientOptions = new RestClientOptions(BaseUrl)
            {
                Authenticator = new HttpBasicAuthenticator(authInfo.Username, authInfo.Password),
                Timeout = TimeSpan.FromSeconds(10)
            };

            var client = new RestClient(restClientOptions);
            var request = new RestRequest("CopilotAssistants/GetCopilotAssistants", Method.Get);
            var response = client.Execute(request, Method.Get);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);
                var assistants = JsonConvert.DeserializeObject<ValdetorCopilotAssistant[]>(response.Content);
                ArgumentNullException.ThrowIfNull(assistants);

                return new ServiceReturn<ValdetorCopilotAssistant[]>(assistants, ValdetorApiResult.Ok);
            }

            var errorMessage = response.ErrorMessage ?? $"API call failed with status: {response.StatusCode}";
            return new ServiceReturn<ValdetorCopilotAssistant[]>(ValdetorApiResult.Error, errorMessage);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error in GetMindizeCopilotAssistants");
            return new ServiceReturn<ValdetorCopilotAssistant[]>(ValdetorApiResult.Error, e.Message);
        }
    }
}
