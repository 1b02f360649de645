/*
 * Wraps one server's dataset endpoints in typed calls: listing datasets, pinging, and creating or
 * replacing a dataset from an uploaded CSV, package or binary file. Every operation except
 * GetDatasets has a sync and an async form. Both forms share a private builder, which joins the
 * normalized base URL with tenant and project segments and attaches the file and form fields. The
 * single RestClient made in the constructor sends every request with an optional bearer token and
 * a thirty-minute timeout. Upload responses then go through ThrowIfNotSuccess, which lets 422
 * through, and are parsed with the shared web-style JSON options into the matching return record.
 */
using valdetor.Engine.StudioApi.Models.Dataset;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Serializers.Json;
using RestSharp.Authenticators;
using RestSharp.Authenticators.OAuth2;
using System.Net;
using RestSharp.Serializers;
using System.Net.Http;

namespace valdetor.Engine.StudioApi;

public class DatasetClient
{
    /// <summary>
    /// One client per instance, reused for every call. It carries the authenticator and the timeout
    /// but no base address, so each request must supply a full absolute URL.
    /// </summary>
    private readonly RestClient _restClient;
    /// <summary>
    /// Trimmed base URL that always ends with '/', so GetUrl can append its path by plain
    /// concatenation.
    /// </summary>
    private readonly string _baseUrl;
    /// <summary>
    /// Created once and shared by all the upload readers. Reusing one options instance also lets
    /// System.Text.Json keep its cached type metadata between calls.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new(JsonSerializerDefaults.Web);

    public DatasetClient(string baseURL, string apiKey)
    {
        // Null throws ArgumentNullException and empty throws ArgumentException. Whitespace-only
        // input passes this check, but it trims to an empty string and then fails the absolute-URI
        // check below.
        ArgumentException.ThrowIfNullOrEmpty(baseURL);
        var trimmedBaseUrl = baseURL.Trim();
        if (!Uri.IsWellFormedUriString(trimmedBaseUrl, UriKind.Absolute))
        {
            // The message quotes the caller's value as given, before trimming.
            throw new ArgumentException($"'{baseURL}' is not a well formed Uri string", nameof(baseURL));
        }
         _baseUrl = UrlHelper.RefineUrl(trimmedBaseUrl);

        // A null or empty apiKey leaves the authenticator null, so requests go out with no
        // Authorization header; otherwise each request carries 'Bearer' plus the key. The TimeSpan
        // arguments are hours, minutes and seconds, giving 30 minutes for pings and uploads alike.
        var options = new RestClientOptions()
        {
            Authenticator = string.IsNullOrEmpty(apiKey) ? null : new OAuth2AuthorizationRequestHeaderAuthenticator(apiKey, "Bearer"),
            Timeout = new TimeSpan(0, 30, 0)
        };

        _restClient = new RestClient(options);
    }

    public async Task<string> UnathorizedPingAsync()
    {
        var request = GetUnathorizedPingRequest();
        var response = await _restClient.ExecuteGetAsync(request);
        // This uses RestSharp's ThrowIfError and not this class's ThrowIfNotSuccess, so the 422
        // rule below does not govern the ping calls that use it.
        response.ThrowIfError();
        return response.Content;
    }

    public string UnathorizedPing()
    {
        var request = GetUnathorizedPingRequest();
        var response = _restClient.ExecuteGet(request);
        response.ThrowIfError();
        return response.Content;
    }

    public async Task<string> PingAsync(Guid tenantId, Guid projectId)
    {
        var request = GetPingRequest(tenantId, projectId);
        var response = await _restClient.ExecuteGetAsync(request);
        response.ThrowIfError();
        return response.Content;
    }

    public string Ping(Guid tenantId, Guid projectId)
    {
        var request = GetPingRequest(tenantId, projectId);
        var response = _restClient.ExecuteGet(request);
        // Unlike PingAsync, this uses ThrowIfNotSuccess, so a 422 response does not throw and its
        // content is returned as the result.
        ThrowIfNotSuccess(response);
        return response.Content;
    }

    /// <summary>
    /// This is read with RestSharp's own deserializer, not the JsonSerializer options used by the
    /// upload readers. A 422 body also reaches deserialization, and a null result throws with the
    /// raw content.
    /// </summary>
    public GetDatasetsReturn GetDatasets(Guid tenantId, Guid projectId)
    {
        // GET on the bare Dataset collection URL. The generic ExecuteGet fills response.Data from
        // the body.
        var restRequest = GetGetDatasetsRequest(tenantId, projectId);
        var response = _restClient.ExecuteGet<GetDatasetsReturn>(restRequest);
        ThrowIfNotSuccess(response);
        return response.Data ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }

    public CreateDatasetFromCsvReturn CreateFromCsv(Guid tenantId, Guid projectId,
                                                    string filePath, string datasetName, string caseIdColumn,
                                                    string activityNameColumn, string activityTimeColumn,
                                                    string resourceColumn = null, string startTimeColumn = null,
                                                    string cultureInfo = "en-US")
    {
        // The builder leaves the verb unset. ExecutePost sends the request as POST, and the shared
        // reader then checks the status and parses the body.
        var restRequest = GetCreateFromCsvRequest(tenantId, projectId, filePath, datasetName, caseIdColumn,
                                                  activityNameColumn, activityTimeColumn, resourceColumn,
                                                  startTimeColumn, cultureInfo);
        var response = _restClient.ExecutePost(restRequest);
        return GetCreateFromCsvReturn(response);
    }


    public async Task<CreateDatasetFromCsvReturn> CreateFromCsvAsync(Guid tenantId, Guid projectId,
                                                                    string filePath, string datasetName, string caseIdColumn,
                                                                    string activityNameColumn, string activityTimeColumn,
                                                                    string resourceColumn = null, string startTimeColumn = null,
                                                                    string cultureInfo = "en-US",
                                                                    CancellationToken cancellationToken = default)
    {
        var restRequest = GetCreateFromCsvRequest(tenantId, projectId, filePath, datasetName, caseIdColumn,
                                                  activityNameColumn, activityTimeColumn, resourceColumn,
                                                  startTimeColumn, cultureInfo);
        // The token reaches only the HTTP exchange. Building the request before it and parsing the
        // response after it cannot be cancelled.
        var response = await _restClient.ExecutePostAsync(restRequest, cancellationToken);
        return GetCreateFromCsvReturn(response);
    }

    public CreateDatasetFromPackageReturn CreateFromPackage(Guid tenantId, Guid projectId,
                                                            string filePath, string datasetName,
                                                            string cultureInfo = "en-US")
    {
        var restRequest = GetCreateFromPackageRequest(tenantId, projectId, filePath,
                                                      datasetName, cultureInfo);
        // Same flow as CreateFromCsv, with the package builder and reader.
        var response = _restClient.ExecutePost(restRequest);
        return GetCreateFromPackageReturn(response);
    }

    public async Task<CreateDatasetFromPackageReturn> CreateFromPackageAsync(Guid tenantId, Guid projectId,
                                                                                string filePath, string datasetName,
                                                                                string cultureInfo = "en-US",
                                                                                CancellationToken cancellationToken = default)
    {
        var restRequest = GetCreateFromPackageRequest(tenantId, projectId, filePath, datasetName,
                                                      cultureInfo);
        var response = await _restClient.ExecutePostAsync(restRequest, cancellationToken);
        return GetCreateFromPackageReturn(response);
    }

    public CreateDatasetFromBinaryReturn CreateFromBinary(Guid tenantId, Guid projectId,
                                                          string filePath, string datasetName,
                                                          string caseIdColumn, string activityNameColumn, string activityTimeColumn,
                                                          string resourceColumn = null, string startTimeColumn = null)
    {
        var restRequest = GetCreateFromBinaryRequest(tenantId, projectId, filePath, datasetName,
                                                     caseIdColumn, activityNameColumn, activityTimeColumn,
                                                     resourceColumn, startTimeColumn);
        var response = _restClient.ExecutePost(restRequest);
        return GetCreateFromBinaryReturn(response);
    }

    public async Task<CreateDatasetFromBinaryReturn> CreateFromBinaryAsync(Guid tenantId, Guid projectId,
                                                                         string filePath, string datasetName,
                                                                         string caseIdColumn, string activityNameColumn, string activityTimeColumn,
                                                                         string resourceColumn = null, string startTimeColumn = null,
                                                                         CancellationToken cancellationToken = default)
    {
        var restRequest = GetCreateFromBinaryRequest(tenantId, projectId, filePath, datasetName,
                                                     caseIdColumn, activityNameColumn, activityTimeColumn,
                                                     resourceColumn, startTimeColumn);
        // Binary creation sends no culture field, so this overload has no cultureInfo parameter.
        var response = await _restClient.ExecutePostAsync(restRequest, cancellationToken);
        return GetCreateFromBinaryReturn(response);
    }

    public UpdateDatasetFromPackageReturn UpdateFromPackage(Guid tenantId, Guid projectId, Guid datasetId,
                                                            string filePath, string cultureInfo = "en-US")
    {
        var restRequest = GetUpdateFromPackageRequest(tenantId, projectId, datasetId, filePath,
                                                      cultureInfo);
        // Updates put the existing dataset id in the URL and go out as PUT instead of POST. They
        // send no dataset name.
        var response = _restClient.ExecutePut(restRequest);
        return GetUpdateFromPackageReturn(response);
    }


    public async Task<UpdateDatasetFromPackageReturn> UpdateFromPackageAsync(Guid tenantId, Guid projectId, Guid datasetId,
                                                                            string filePath, string cultureInfo = "en-US",
                                                                            CancellationToken cancellationToken = default)
    {
        var restRequest = GetUpdateFromPackageRequest(tenantId, projectId, datasetId, filePath, cultureInfo);
        // The token is passed only to the PUT itself, as in the create methods.
        var response = await _restClient.ExecutePutAsync(restRequest, cancellationToken);
        return GetUpdateFromPackageReturn(response);
    }

    public UpdateDatasetFromCsvReturn UpdateFromCsv(Guid tenantId, Guid projectId, Guid datasetId,
                                                    string filePath, string cultureInfo = "en-US")
    {
        var restRequest = GetUpdateFromCsvRequest(tenantId, projectId, datasetId, filePath, cultureInfo);
        var response = _restClient.ExecutePut(restRequest);
        return GetUpdateFromCsvReturn(response);
    }

    public async Task<UpdateDatasetFromCsvReturn> UpdateFromCsvAsync(Guid tenantId, Guid projectId, Guid datasetId,
                                                                     string filePath, string cultureInfo = "en-US",
                                                                     CancellationToken cancellationToken = default)
    {
        var restRequest = GetUpdateFromCsvRequest(tenantId, projectId, datasetId, filePath, cultureInfo);
        var response = await _restClient.ExecutePutAsync(restRequest, cancellationToken);
        return GetUpdateFromCsvReturn(response);
    }

    public UpdateDatasetFromBinaryReturn UpdateFromBinary(Guid tenantId, Guid projectId, Guid datasetId, string filePath)
    {
        var restRequest = GetUpdateFromBinaryRequest(tenantId, projectId, datasetId, filePath);
        var response = _restClient.ExecutePut(restRequest);
        return GetUpdateFromBinaryReturn(response);
    }

    public async Task<UpdateDatasetFromBinaryReturn> UpdateFromBinaryAsync(Guid tenantId, Guid projectId, Guid datasetId,
                                                                          string filePath, CancellationToken cancellationToken = default)
    {
        var restRequest = GetUpdateFromBinaryRequest(tenantId, projectId, datasetId, filePath);
        var response = await _restClient.ExecutePutAsync(restRequest, cancellationToken);
        return GetUpdateFromBinaryReturn(response);
    }

    private RestRequest GetGetDatasetsRequest(Guid tenantId, Guid projectId)
    {
        // The collection URL with no suffix. The same base path with a suffix serves the uploads
        // and pings below.
        return new RestRequest(GetUrl(tenantId, projectId), Method.Get);
    }

    private RestRequest GetCreateFromCsvRequest(Guid tenantId, Guid projectId,
                                                string filePath, string datasetName, string caseIdColumn,
                                                string activityNameColumn, string activityTimeColumn,
                                                string resourceColumn, string startTimeColumn,
                                                string cultureInfo)
    {
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/csv");
        // Because a file is attached below, these parameters are sent as multipart form fields
        // beside the file.
        request.AddParameter("datasetName", datasetName);
        request.AddParameter("caseIdColumn", caseIdColumn);
        request.AddParameter("activityNameColumn", activityNameColumn);
        request.AddParameter("activityTimeColumn", activityTimeColumn);
        // A null column is left out of the form entirely, while an empty string would still be
        // sent as an empty field.
        if (resourceColumn != null)
        {
            request.AddParameter("resourceColumn", resourceColumn);
        }
        if (startTimeColumn != null)
        {
            request.AddParameter("startTimeColumn", startTimeColumn);
        }
        // Every upload builder uses the same form field name 'file' for the uploaded content.
        request.AddFile("file", filePath);
        // cultureInfo is always sent; the public methods default it to 'en-US'.
        request.AddParameter("cultureInfo", cultureInfo);

        return request;
    }

    private RestRequest GetCreateFromPackageRequest(Guid tenantId, Guid projectId,
                                                    string filePath, string datasetName,
                                                    string cultureInfo)
    {
        // Package uploads carry only the name, the file and the culture, with no column mapping.
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/package");
        request.AddParameter("datasetName", datasetName);
        request.AddFile("file", filePath);
        request.AddParameter("cultureInfo", cultureInfo);

        return request;
    }

    private RestRequest GetCreateFromBinaryRequest(Guid tenantId, Guid projectId,
                                                   string filePath, string datasetName,
                                                   string caseIdColumn, string activityNameColumn, string activityTimeColumn,
                                                   string resourceColumn, string startTimeColumn)
    {
        // Binary uploads carry the same column fields as CSV uploads but no cultureInfo.
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/binary");
        request.AddParameter("datasetName", datasetName);
        request.AddParameter("caseIdColumn", caseIdColumn);
        request.AddParameter("activityNameColumn", activityNameColumn);
        request.AddParameter("activityTimeColumn", activityTimeColumn);
        if (resourceColumn != null)
        {
            request.AddParameter("resourceColumn", resourceColumn);
        }
        if (startTimeColumn != null)
        {
            request.AddParameter("startTimeColumn", startTimeColumn);
        }
        request.AddFile("file", filePath);

        return request;
    }

    private RestRequest GetUpdateFromPackageRequest(Guid tenantId, Guid projectId,
                                                    Guid datasetId, string filePath,
                                                    string cultureInfo)
    {
        // The dataset id adds a path segment, giving '.../Dataset/{datasetId}/package'. Only the
        // file and the culture are sent.
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/{datasetId}/package");
        request.AddFile("file", filePath);
        request.AddParameter("cultureInfo", cultureInfo);

        return request;
    }

    private RestRequest GetUpdateFromCsvRequest(Guid tenantId, Guid projectId,
                                                Guid datasetId, string filePath,
                                                string cultureInfo)
    {
        // Same shape as the package update, with the '/csv' suffix.
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/{datasetId}/csv");
        request.AddFile("file", filePath);
        request.AddParameter("cultureInfo", cultureInfo);

        return request;
    }

    private RestRequest GetUpdateFromBinaryRequest(Guid tenantId, Guid projectId, Guid datasetId, string filePath)
    {
        // Binary updates send only the file.
        var request = new RestRequest($"{GetUrl(tenantId, projectId)}/{datasetId}/binary");
        request.AddFile("file", filePath);

        return request;
    }

    private RestRequest GetUnathorizedPingRequest()
    {
        // The route needs tenant and project segments, so each call fills them with fresh random
        // ids. None of the caller's own ids are sent.
        Guid tenantId = Guid.NewGuid();
        Guid projectId = Guid.NewGuid();
        return new RestRequest($"{GetUrl(tenantId, projectId)}/unauthorized-ping", Method.Get);
    }

    private RestRequest GetPingRequest(Guid tenantId, Guid projectId)
    {
        return new RestRequest($"{GetUrl(tenantId, projectId)}/ping", Method.Get);
    }

    private string GetUrl(Guid tenantId, Guid projectId)
    {
        var dataConnectionsSegment = $"api/{tenantId}/{projectId}/Dataset";
        // Plain concatenation relies on the constructor having ensured that _baseUrl ends with
        // '/'.
        var url = _baseUrl + dataConnectionsSegment;

        return url;
    }

    // throws only for unsuccessful responses other than 'UnprocessableEntity'
    private static void ThrowIfNotSuccess(RestResponse response)
    {
        // A transport failure with no HTTP status is also unsuccessful and throws. A 422 falls
        // through, so the caller's reader deserializes that body into the normal return type.
        if (!response.IsSuccessful && response.StatusCode != HttpStatusCode.UnprocessableEntity)
        {
            // The message joins RestSharp's ErrorMessage, then the inner exception's message (or
            // the outer one when there is no inner), then '. ' and the raw body. Null parts
            // concatenate as empty. The status code is carried on the exception.
            throw new HttpRequestException(
                response.ErrorMessage + (response.ErrorException?.InnerException?.Message ?? response.ErrorException?.Message) + ". " + response.Content, null, response.StatusCode);
        }
    }

    private static CreateDatasetFromCsvReturn GetCreateFromCsvReturn(RestResponse response)
    {
        // This runs before parsing so that failed responses surface as HttpRequestException and
        // not as a JSON error.
        ThrowIfNotSuccess(response);

        // Read with the web defaults the server writes with (camelCase names, matched without
        // regard to case). A null body becomes "", which makes Deserialize throw a JsonException.
        // A body of "null" instead yields null and throws the exception below.
        return JsonSerializer.Deserialize<CreateDatasetFromCsvReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }

    private static UpdateDatasetFromCsvReturn GetUpdateFromCsvReturn(RestResponse response)
    {
        // Same steps as GetCreateFromCsvReturn: a status check, then a web-style parse that throws
        // on an empty body or on a 'null' body.
        ThrowIfNotSuccess(response);

        return JsonSerializer.Deserialize<UpdateDatasetFromCsvReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }

    private static CreateDatasetFromPackageReturn GetCreateFromPackageReturn(RestResponse response)
    {
        // A 422 body passes the check and is parsed here into the package result.
        ThrowIfNotSuccess(response);

        return JsonSerializer.Deserialize<CreateDatasetFromPackageReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }
    private static UpdateDatasetFromPackageReturn GetUpdateFromPackageReturn(RestResponse response)
    {
        // Same check-then-parse sequence for package updates.
        ThrowIfNotSuccess(response);

        return JsonSerializer.Deserialize<UpdateDatasetFromPackageReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }

    private static CreateDatasetFromBinaryReturn GetCreateFromBinaryReturn(RestResponse response)
    {
        // Same check-then-parse sequence for binary creation.
        ThrowIfNotSuccess(response);

        return JsonSerializer.Deserialize<CreateDatasetFromBinaryReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }

    private static UpdateDatasetFromBinaryReturn GetUpdateFromBinaryReturn(RestResponse response)
    {
        // Same check-then-parse sequence for binary updates. It is the last of the six readers
        // that share ReadOptions.
        ThrowIfNotSuccess(response);

        return JsonSerializer.Deserialize<UpdateDatasetFromBinaryReturn>(response.Content ?? "", ReadOptions)
            ?? throw new Exception($"couldn't deserialize: {response.Content}");
    }
}
