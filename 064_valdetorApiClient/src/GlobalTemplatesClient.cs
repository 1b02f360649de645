/*
 * Fetches shared global templates, their images and their summary list from a remote API over HTTP
 * basic authentication. Each static method reads credentials from AuthHelper, builds a fresh
 * RestClient against the shared BaseUrl with a ten-second timeout, and turns the response into a
 * ServiceReturn. Failures, including missing credentials, are caught and returned as Error results
 * rather than thrown.
 */
using valdetor.Api.Dto;
using valdetor.Authorization;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

namespace valdetor.Api.Client;

public static class GlobalTemplatesClient
{
    /// <summary>
    /// Static and settable, so a change affects every later call from any caller.
    /// </summary>
    public static string BaseUrl { get; set; } = "https://api.analytics-platform.example/";

    public static async Task<ServiceReturn<ValdetorGlobalTemplate>> GetGlobalTemplate(Guid templateId)
    {
        try
        {
            var authInfo = AuthHelper.GetAuthInfo(null, null);
            // Blank credentials throw here only to reach the catch below, which turns them into an
            // Error result.
            if (string.IsNullOrWhiteSpace(authInfo.Username) ||
                string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check the license.");
            }

            var restClientOptions = new RestClientOptions(GlobalTemplatesClient.BaseUrl)
            {
                Authenticator = new HttpBasicAuthenticator(authInfo.Username, authInfo.Password),
                Timeout = TimeSpan.FromSeconds(10)
            };

            var client = new RestClient(restClientOptions);

            var request = new RestRequest($"Templates/GetGlobalTemplate", Method.Get);
            request.AddQueryParameter("templateId", templateId);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                // A successful response with an empty body, or one that deserializes to null,
                // throws into the catch, so the caller gets the generic error text instead.
                ArgumentNullException.ThrowIfNull(response.Content);
                var globalTemplates = JsonConvert.DeserializeObject<ValdetorGlobalTemplate>(response.Content);
                ArgumentNullException.ThrowIfNull(globalTemplates);

                return new ServiceReturn<ValdetorGlobalTemplate>(globalTemplates, ValdetorApiResult.Ok);
            }

            // When the failure carries no error message this throws as well, again ending in the
            // generic error text from the catch.
            ArgumentNullException.ThrowIfNull(response.ErrorMessage );

            return new ServiceReturn<ValdetorGlobalTemplate>(ValdetorApiResult.Error, response.ErrorMessage);
        }
        catch (Exception e)
        {
            Log.Error(e, $"Error in GetGlobalTemplate -  templateId: {templateId}");
            return new ServiceReturn<ValdetorGlobalTemplate>(ValdetorApiResult.Error, "Error adding data source");
        }
    }

    public static async Task<ServiceReturn<byte[]>> GetGlobalTemplateImage(Guid templateId)
    {
        try
        {
            var authInfo = AuthHelper.GetAuthInfo(null, null);
            if (string.IsNullOrWhiteSpace(authInfo.Username) ||
                string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check the license.");
            }

            var restClientOptions = new RestClientOptions(GlobalTemplatesClient.BaseUrl)
            {
                Authenticator = new HttpBasicAuthenticator(authInfo.Username, authInfo.Password),
                Timeout = TimeSpan.FromSeconds(10)
            };

            var client = new RestClient(restClientOptions);

            var request = new RestRequest($"Templates/GetGlobalTemplateImage", Method.Get);
            request.AddQueryParameter("templateId", templateId);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful && response.Content != null)
            {
                // The body is read as a JSON string that Newtonsoft decodes from base64 into
                // bytes; a body of null yields a null array with an Ok status.
                var bytes = JsonConvert.DeserializeObject<byte[]>(response.Content);
                return new ServiceReturn<byte[]>(bytes, ValdetorApiResult.Ok);
            }

            // A failure without an error message returns an empty string as the message.
            return new ServiceReturn<byte[]>(ValdetorApiResult.Error, response.ErrorMessage ?? "");
        }
        catch (Exception e)
        {
            Log.Error(e, $"Error in GetGlobalTemplate -  templateId: {templateId}");
            return new ServiceReturn<byte[]>(ValdetorApiResult.Error, "Error adding data source");
        }
    }

    /// <summary>
    /// Calls API to fetch array of global templates infos. About global template info - look to  related documentation for details
    /// </summary>
    public static ServiceReturn<ValdetorGlobalTemplateInfo[]> GetGlobalTemplateInfos()
    {
        try
        {
            var authInfo = AuthHelper.GetAuthInfo(null, null);
            if (string.IsNullOrWhiteSpace(authInfo.Username) ||
                string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check the license.");
            }

            var restClientOptions = new RestClientOptions(GlobalTemplatesClient.BaseUrl)
            {
                Authenticator = new HttpBasicAuthenticator(authInfo.Username, authInfo.Password),
                Timeout = TimeSpan.FromSeconds(10)
            };

            var client = new RestClient(restClientOptions);

            var request = new RestRequest($"Templates/GetGlobalTemplateInfos", Method.Get);

            // Unlike the other two methods this call is synchronous and blocks the caller until
            // the response arrives or the ten-second timeout passes.
            var response = client.Execute(request, Method.Get);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);
                var globalTemplates =
                    JsonConvert.DeserializeObject<ValdetorGlobalTemplateInfo[]>(response.Content);
                ArgumentNullException.ThrowIfNull(globalTemplates);

                return new ServiceReturn<ValdetorGlobalTemplateInfo[]>(globalTemplates, ValdetorApiResult.Ok);
            }
            else
            {
                // Without a transport message the status code is reported, for example API call
                // failed with status: NotFound for a 404.
                var errorMessage = response.ErrorMessage ?? $"API call failed with status: {response.StatusCode}";
                return new ServiceReturn<ValdetorGlobalTemplateInfo[]>(ValdetorApiResult.Error, errorMessage);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, $"Error in GetGlobalTemplateInfos");
            // Here the exception's own message is returned, so missing credentials surface as the
            // license message rather than a generic text.
            return new ServiceReturn<ValdetorGlobalTemplateInfo[]>(ValdetorApiResult.Error, e.Message);
        }
    }
}
