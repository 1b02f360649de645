/*
 * Checks and writes to a global log service under the shared ValdetorApiClient base URL.
 * PingServer calls without authentication, returns the body text and throws on failure. SendLog
 * posts the request as a JSON body and reports any failure, thrown or returned, as false.
 */
using Newtonsoft.Json;
using RestSharp;
using valdetor.Api.Dto;
using valdetor.Api.Dto.GlobalLog;
using valdetor.Engine.StudioApi;
using valdetor.SuperLogging;

namespace valdetor.Api.Client;

public class GloblaLogClient : ValdetorApiClient
{
    public static async Task<string> PingServer()
    {
        var restClient = new RestClient(new RestClientOptions(ValdetorApiClient.BaseUrl) { Timeout = TimeSpan.FromSeconds(30) });
        var request = new RestRequest("globallog/ping");

        var response = await restClient.ExecuteAsync(request);

        if (response.IsSuccessful)
        {
            ArgumentNullException.ThrowIfNull(response.Content);

            return response.Content;
        }
        throw new Exception("Error pinging GlobalLog: " + response.ErrorMessage);
    }

    public static async Task<bool> SendLog(GlobalLogRequest logRequest)
    {
        // Exceptions from serialization, client setup or the call are all swallowed, so this
        // method itself does not throw.
        try
        {
            var restClient = GetRestClientWithAuthentication();
            var request = new RestRequest("globallog", Method.Post);
            var json = JsonConvert.SerializeObject(logRequest);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            var response = await restClient.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                return true;
            }
        }
        catch
        {
        }

        return false;
    }
}
