/*
 * Wraps a remote copilot service in static async calls that list copilots, create threads and
 * messages, start runs and poll them for an answer. PingServer builds a plain RestClient on
 * BaseUrl, and every other request gets its client from GetRestClientWithAuthentication. On
 * success the body is parsed with Newtonsoft, and a null body or a null parse throws
 * ArgumentNullException; on failure a plain Exception is thrown. A question goes through
 * CreateRunWithMessage, which posts the message to the thread before starting the run. One of two
 * polling loops then calls GetRunResponse once a second until the run completes, fails or the time
 * budget runs out.
 */
using RestSharp;
using valdetor.Engine.StudioApi.Models.Copilot;
using valdetor.Api.Client.Models;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.StudioApi;

public class CoPilotClient : ValdetorApiClient
    {
        /// <summary>
        /// Sends a GET to copilot/ping on a client built without authentication and returns the raw
        /// response text unparsed.
        /// </summary>
        public static async Task<string> PingServer()
        {
            var client = new RestClient(new RestClientOptions(BaseUrl));
            var request = new RestRequest("copilot/ping");
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                return response.Content;
            }

            throw new Exception("Error listing CoPilots: " + response.ErrorMessage);
        }

        /// <summary>
        /// Fetches the whole list on every call and does an exact, case-sensitive match on name. It
        /// returns the first match, or null when none matches.
        /// </summary>
        public static async Task<CoPilotInfo?> GetCopilotByName(string coPilotName)
        {
            var coPilots = await ListCoPilots();
            // ListCoPilots either returns a non-null array or throws, so the null-forgiving
            // operator holds here.
            foreach (var coPilot in coPilots!)
            {
                if (coPilot.name == coPilotName)
                    return coPilot;
            }

            return null;
        }

        /// <summary>
        /// Sends a GET to copilot and returns the parsed array. An empty JSON array comes back as
        /// an empty array, not as null.
        /// </summary>
        public static async Task<CoPilotInfo[]?> ListCoPilots()
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilot");
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var coPilots = JsonConvert.DeserializeObject<CoPilotInfo[]>(response.Content);
                ArgumentNullException.ThrowIfNull(coPilots, nameof(coPilots));
                return coPilots;
            }

            throw new Exception("Error listing CoPilots: " + response.ErrorMessage);
        }

        /// <summary>
        /// Wraps the single message in a one-element array, so it posts the same body shape as
        /// CreateThreadWithMessages.
        /// </summary>
        public static async Task<CoPilotThread?> CreateThreadWithMessage(string message)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads", Method.Post);
            var json = ValdetorJson.SerializeObject(
                new MessageArrayRequest
                {
                    Messages = [message]
                });
            // A RequestBody parameter named after a content type makes RestSharp send the JSON
            // string as the raw body with that content type.
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var thread = JsonConvert.DeserializeObject<CoPilotThread>(response.Content);
                ArgumentNullException.ThrowIfNull(thread, "coPilotThread");
                Log.Information("CreateThreadWithMessage: " + message + ", threadId: " + thread.id);
                return thread;
            }

            throw new Exception("Error creating copilot thread: " + response.ErrorMessage);
        }

        public static async Task<CoPilotThread?> CreateThreadWithMessages(string[] messages)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads", Method.Post);
            var json = ValdetorJson.SerializeObject(
                new MessageArrayRequest
                {
                    Messages = messages
                });
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var thread = JsonConvert.DeserializeObject<CoPilotThread>(response.Content);
                ArgumentNullException.ThrowIfNull(thread, "coPilotThread");
                // The null check on messages only keeps this log line from failing; the body was
                // already serialized above.
                Log.Information($"CreateThreadWithMessage: {(messages == null ? "" : string.Join(", ", messages))}, threadId: {thread.id}");
                return thread;
            }

            throw new Exception("Error creating copilot thread: " + response.ErrorMessage);
        }

        /// <summary>
        /// Posts one message to an existing thread. On failure it throws without RestSharp's error
        /// text, and it returns nothing on success.
        /// </summary>
        public static async Task CreateMessage(string thread_id, string message)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads/messages", Method.Post);
            var body = new CoPilotMessageRequest
            {
                thread_id = thread_id,
                message = message,
            };

            // This body goes through Newtonsoft's default settings, not ValdetorJson, so its field
            // naming may differ from the other requests.
            request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            if (!response.IsSuccessful)
                throw new Exception("Couldn't create message");
        }

        /// <summary>
        /// Makes two requests in order: the message is first added to the thread, then the run is
        /// created with the same message in its body. If CreateMessage throws, no run is started.
        /// </summary>
        public static async Task<CoPilotCreateRunReturn?> CreateRunWithMessage(string copilot_id, string thread_id, string message, CoPilotEnvironmentInfo? info)
        {
            await CreateMessage(thread_id, message);

            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads/createrun", Method.Post);
            var body = new CoPilotRunRequest
            {
                copilot_id = copilot_id,
                thread_id = thread_id,
                message = message,
            };

            // When info is null, the environment fields keep their defaults. The copilot_id
            // assignment repeats the value set in the initializer.
            if (info != null)
            {
                body.analysis_name = info.analysis_name;
                body.copilot_id = copilot_id;
                body.dataset_name = info.dataset_name;
                body.license_email = info.license_email;
                body.product_name = info.product_name;
                body.tenant_name = info.tenant_name;
                body.user_email = info.user_email;
                body.user_name = info.user_name;
                body.source_url = info.source_url;
                body.product_version = info.product_version;
            }

            var json = ValdetorJson.SerializeObject(body);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var coPilotResponse = JsonConvert.DeserializeObject<CoPilotCreateRunReturn>(response.Content);
                ArgumentNullException.ThrowIfNull(coPilotResponse, "coPilotRunReturn");
                return coPilotResponse;
            }

            throw new Exception("Error creating copilot run: " + response.ErrorMessage);
        }

        /// <summary>
        /// Thread and run ids are joined into the path as they are, with no escaping. This endpoint
        /// returns the same shape as the create-run call.
        /// </summary>
        public static async Task<CoPilotCreateRunReturn?> RetreiveRun(string thread_id, string run_id)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads/" + thread_id + "/runs/" + run_id);
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var coPilotResponse = JsonConvert.DeserializeObject<CoPilotCreateRunReturn>(response.Content);
                ArgumentNullException.ThrowIfNull(coPilotResponse, "coPilotRunReturn");
                return coPilotResponse;
            }

            throw new Exception("Error retrieving copilot run: " + response.ErrorMessage);
        }

        /// <summary>
        /// The runresponse endpoint yields the run_status, response and error_message that both
        /// polling loops read.
        /// </summary>
        public static async Task<CoPilotRunResponse?> GetRunResponse(string thread_id, string run_id)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads/" + thread_id + "/runresponse/" + run_id);
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var coPilotResponse = JsonConvert.DeserializeObject<CoPilotRunResponse>(response.Content);
                ArgumentNullException.ThrowIfNull(coPilotResponse, "coPilotRunReturn");
                return coPilotResponse;
            }

            throw new Exception("Error retrieving copilot run: " + response.ErrorMessage);
        }

        /// <summary>
        /// Returns Success with the response when the run completes, throws with the service's
        /// error_message when it fails, and returns TimeOut set when time runs out. Exceptions from
        /// creating the run or from polling reach the caller unchanged.
        /// </summary>
        public static async Task<CoPilotAskQuestionReturn> AskQuestionAndWaitForResponse(string copilot_id, string thread_id, string message, int maxWaitSeconds, CoPilotEnvironmentInfo? info)
        {
            var retVal = new CoPilotAskQuestionReturn();
            var createRunResult = await CreateRunWithMessage(copilot_id, thread_id, message, info);
            if (createRunResult == null) throw new Exception("createRunResult is null");
            if (createRunResult.id == null) throw new Exception("createRunResult.id is null");
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Elapsed time is checked only before each poll, so a slow request can run past the
            // budget. With maxWaitSeconds 5, about five polls happen one second apart, plus
            // request time. A value of 0 or less skips polling and returns a timeout at once.
            while (stopwatch.Elapsed.TotalSeconds < maxWaitSeconds)
            {
                var runResponse = await GetRunResponse(thread_id, createRunResult.id);
                // GetRunResponse returns a non-null value or throws, which the null-forgiving
                // operator relies on.
                if (runResponse!.run_status == CoPilotRunStatusEnum.Completed)
                {
                    retVal.Response = runResponse.response;
                    retVal.Success = true;
                    return retVal;
                }

                if (runResponse.run_status == CoPilotRunStatusEnum.Failed)
                {
                    throw new Exception(runResponse.error_message);
                }

                // Any other status waits one second and polls again.
                await Task.Delay(1000);
            }

            retVal.TimeOut = true;
            return retVal;
        }

        /// <summary>
        /// Sends a GET for all messages on the thread and returns them as an array.
        /// </summary>
        public static async Task<CoPilotMessage[]?> GetMessages(string thread_id)
        {
            var client = GetRestClientWithAuthentication();
            var request = new RestRequest("copilotthreads/" + thread_id + "/messages");
            var response = await client.ExecuteAsync(request);
            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content, nameof(response.Content));
                var messages = JsonConvert.DeserializeObject<CoPilotMessage[]>(response.Content);
                ArgumentNullException.ThrowIfNull(messages, nameof(messages));
                return messages;
            }

            throw new Exception("Error retrieving copilot run: " + response.ErrorMessage);
        }

        /// <summary>
        /// Scans the thread's messages for the first whose run_id matches. Interpolation turns a
        /// null message or a null run_id into an empty string, so such entries never match a
        /// non-empty run_id.
        /// </summary>
        public static async Task<CoPilotMessage?> GetMessageFromRun(string thread_id, string run_id)
        {
            var messages = await GetMessages(thread_id);
            foreach (var message in messages!)
            {
                if ($"{message?.run_id}" == run_id)
                    return message;
            }

            return null;
        }

        /// <summary>
        /// Unlike AskQuestionAndWaitForResponse, it reports problems in the returned
        /// CopilotResponse instead of throwing. Blank inputs return at once with a message, a
        /// failed run returns the service's message, and a timeout sets TimedOut. Any exception is
        /// logged and replaced by a generic message.
        /// </summary>
        public static async Task<CopilotResponse> SendPromptAndWaitForAnswer(string copilotId, string threadId, string prompt, CoPilotEnvironmentInfo? info, int secondsTimeout = 60)
        {
            var retVal = new CopilotResponse();

            try
            {
                if (string.IsNullOrWhiteSpace(copilotId))
                    return retVal.SetErrorMessage("The copilot is unknown");
                if (string.IsNullOrWhiteSpace(threadId))
                    return retVal.SetErrorMessage("Please create a thread first");

                if (string.IsNullOrWhiteSpace(prompt))
                    return retVal.SetErrorMessage("Please as me something");

                var createRunResult = await CreateRunWithMessage(copilotId, threadId, prompt, info);
                // The run id is stored as soon as the run exists, so a failed or timed-out result
                // still carries it.
                retVal.RunId = createRunResult!.id;
                if (createRunResult == null)
                    return retVal.SetErrorMessage("Unknown error happened - no prompt return");
                if (createRunResult.id == null)
                    return retVal.SetErrorMessage("Unknown error happened - no prompt return id");
                var run_id = createRunResult.id!;
                
                // The poll interval is in milliseconds. With the default 60-second timeout this
                // gives about 60 polls.
                int checkInterval = 1000;
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                while (stopwatch.Elapsed.TotalSeconds < secondsTimeout)
                {
                    var coPilotReturn = await GetRunResponse(threadId, run_id);
                    if (coPilotReturn!.run_status == CoPilotRunStatusEnum.Completed)
                    {
                        retVal.ResponseMessage = coPilotReturn.response;
                        retVal.Success = true;
                        return retVal;
                    }
                    if (coPilotReturn.run_status == CoPilotRunStatusEnum.Failed)
                    {
                        // A null error_message from the service becomes an empty error string.
                        return retVal.SetErrorMessage(coPilotReturn.error_message ?? "");
                    }
                    await Task.Delay(checkInterval);
                }

                // Reached only when the loop runs out of time without a Completed or Failed
                // status.
                retVal.TimedOut = true;
                retVal.Success = false;
                retVal.ErrorMessage = "Copilot timedout";
            }
            catch (Exception ex)
            {
                // The exception detail goes only to the log; the caller sees the generic text.
                retVal.Success = false;
                Log.Error(ex, ex.Message);
                retVal.ErrorMessage = "Unknown server error. Please try again";
            }
            return retVal;
        }
    }
