/*
 * Wraps calls to an OpenAI-compatible REST service: a one-shot chat completion, and the Assistants
 * flow of threads, messages and runs. Every call builds a new RestClient against the static
 * BaseUrl and is stamped by AddHeaders. BaseUrl and OpenAPIKey are therefore shared by all
 * instances and need to be set before any call. The run flow starts with CreateThreadWithMessage
 * or CreateThreadWithMessages, then CreateRun with the thread id. It then repeats
 * GetRunMessageWithStatus with both ids, which uses RetreiveRun and, once the run has completed,
 * GetMessageFromRun over ListMessages. Failures mostly come back as null, empty arrays or result
 * objects carrying an error message, but a successful reply with no body throws.
 */
using valdetor.Engine.Chatbot.OpenAI.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace valdetor.Engine.Chatbot.OpenAI
{
    public class OpenAiHelper
    {
        /// <summary>
        /// Endpoint of the OpenAI-compatible service; a setting, static like OpenAPIKey.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://api.openai.com/";

        /// <summary>
        /// Sent as the Bearer token on every request; while it is null the header value is just
        /// "Bearer " with nothing after it.
        /// </summary>
        public static string? OpenAPIKey { get; set; }

        public const string PromptPostFix = "++++";

        /// <summary>
        /// ModelName is sent as the model field. On success Content holds the whole raw JSON body
        /// of the reply, so the generated text still has to be read out of its choices by the
        /// caller.
        /// </summary>
        public async Task<ValdetorCompletionResult> GetCompletionAsync(string prompt, string ModelName)
        {
            // A set fixed-completion source is asked first, and only a successful answer from it
            // is returned, with no HTTP request made; otherwise the call falls through to the
            // service.
            if (ValdetorChatFixedCompletion.Instance is not null)
            {
                var fixedCompletion = ValdetorChatFixedCompletion.Instance.GetCompletion(prompt);
                if (fixedCompletion.Success)
                    return fixedCompletion;
            }
            var suffixedPrompt = prompt + $" {PromptPostFix}";

            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/chat/completions", Method.Post);

            AddHeaders(request);

            // The system message limits the reply to JSON only; the user message carries the
            // prompt as passed, with null sent as an empty string.
            var messages = new[] { new { role = "system", content = "Given a process mining query, produce valid JSON as cyraNex Configuation Language. Only return valid JSON and don't return commentary." },
                new { role = "user", content = prompt ?? "" } };

            // A temperature of 0 and a top_p of 1 ask the service for its most deterministic
            // sampling; max_tokens caps the length of the reply.
            var body = new { model = ModelName, messages, max_tokens = 651, temperature = 0, top_p = 1, frequency_penalty = 0, presence_penalty = 0 };

            request.AddJsonBody(body);

            var response = await client.ExecuteAsync(request);

            // IsSuccessful needs both a completed transport and a success status. Otherwise the
            // status text and any body are joined into ErrorMessage, e.g. "Error calling API:
            // Unauthorized, response.Content: {...}".
            if (response.IsSuccessful)
            {
                return new ValdetorCompletionResult() { Success = true, Content = response.Content };
            }
            else
            {
                return new ValdetorCompletionResult() { Success = false, ErrorMessage = "Error calling API: " + response.StatusDescription + ", response.Content: " + response.Content };
            }
        }
        /// <summary>
        /// Get the list of assistants
        /// </summary>
        /// <returns></returns>
        public async Task<AssistantInfo[]> ListAssistants()
        {
            // Returns the data array of the list reply; a failed call, or a body that deserializes
            // to null, yields an empty array rather than null.
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/assistants", Method.Get);

            AddHeaders(request);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                // A successful reply with no body throws ArgumentNullException here instead of
                // falling through to the empty result; the other calls check their replies the
                // same way.
                ArgumentNullException.ThrowIfNull(response.Content);

                var listResult = JsonConvert.DeserializeObject<ListAssistantsReturn>(response.Content);
                if (listResult != null)
                    return listResult.data;
            }
            return new AssistantInfo[0];
        }
        /// <summary>
        /// Get the information about the assistant
        /// </summary>
        /// <param name="assistant_id">The ID string of the assistant that you want to get information about.</param>
        /// <returns></returns>
        public async Task<AssistantInfo?> GetAssistant(string assistant_id)
        {
            var client = new RestClient(BaseUrl);
            // assistant_id is joined into the path unchanged, so it must be a bare ID; any failure
            // returns null.
            var request = new RestRequest("/v1/assistants/" + assistant_id, Method.Get);

            AddHeaders(request);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);

                var listResult = JsonConvert.DeserializeObject<AssistantInfo>(response.Content);
                if (listResult != null)
                    return listResult;
            }
            return null;
        }
        /// <summary>
        /// Create AssistantThread with a set of messages. Message[0] == System Message
        /// </summary>
        /// <param name="message">The first message to add to the thread as a system message.</param>
        /// <returns>The completed Assistant Thread with the message and a new thread Id</returns>
        public async Task<AssistantThread?> CreateThreadWithMessage(string message)
        {
            // CreateUserMessage posts the text with role user. The thread returned is the object
            // from creation and is not reloaded after the post.
            AssistantThread? thread = await CreateThread();

            // A failed CreateThread gives null, so thread?.id turns that failure into an
            // ArgumentNullException before any message is posted.
            ArgumentNullException.ThrowIfNull(thread?.id);
            await CreateUserMessage(thread.id, message);
            return thread;
        }
        public async Task<AssistantThread?> CreateThreadWithMessages(string[] messages)
        {
            AssistantThread? thread = await CreateThread();
            ArgumentNullException.ThrowIfNull(thread?.id);
            // Each post is awaited before the next, so messages enter the thread in array order;
            // an empty array gives a thread with no messages.
            foreach (var message in messages)
            {                
                await CreateUserMessage(thread.id, message);
            }
            return thread;
        }

        public async Task<AssistantThread?> CreateThread()
        {
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/threads", Method.Post);

            AddHeaders(request);

            // The empty JSON object asks for a thread with no messages or metadata.
            var body = new { };

            request.AddJsonBody(body);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);
                var threadResult = JsonConvert.DeserializeObject<AssistantThread>(response.Content);
                if (threadResult != null)
                {
                    return threadResult;
                }
            }
            return null;
        }

        public async Task<MessageResponse?> CreateUserMessage(string thread_id, string message)
        {
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/threads/" + thread_id + "/messages", Method.Post);

            AddHeaders(request);
            // Every message is posted with role user; the parsed reply is returned, or null on
            // failure.
            var messageInput = new { role = "user", content = message };

            request.AddJsonBody(messageInput);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);

                var messageResult = JsonConvert.DeserializeObject<MessageResponse>(response.Content);
                if (messageResult != null)
                {
                    return messageResult;
                }
            }
            return null;
        }
        /// <summary>
        /// List all the messages in a thread. 
        /// </summary>
        /// <param name="thread_id"></param>
        /// <returns></returns>
        public async Task<MessageResponse[]> ListMessages(string thread_id)
        {
            // A failed call, a null parse result and a missing data array all come back as an
            // empty array, so callers can loop without null checks.
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/threads/" + thread_id + "/messages", Method.Get);

            AddHeaders(request);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);

                var result = JsonConvert.DeserializeObject<ResponseMessagesWrapper>(response.Content);

                if (result is not null && result.data is not null)
                    return result.data;
            }
            return Array.Empty<MessageResponse>();
        }


        /// <summary>
        /// A rejected request is not turned into null here. It becomes a run object with status
        /// "failed" and the error text in last_error, so callers see it the same way as a run the
        /// service failed. Null remains only for a successful reply that parses to null.
        /// </summary>
        public async Task<CreateRunResponse?> CreateRun(string assistant_id, string thread_id, double temperature)
        {
            // assistant_id and thread_id are both on the url creation of the POST request
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/threads/" + thread_id + "/runs", Method.Post);
            var run = new { assistant_id };

            AddHeaders(request);

            request.AddJsonBody(run);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);

                var runResult = JsonConvert.DeserializeObject<CreateRunResponse>(response.Content);
                if (runResult != null)
                {
                    return runResult;
                }
            }
            else
            {
                // A failed response with no body falls back to the transport error or status text.
                var errorContent = response.Content ?? response.ErrorMessage ?? response.StatusDescription;

                // Error occuring on OpenAI system.
                var responseErrorRun = new CreateRunResponse()
                {
                    status = "failed",
                    last_error = errorContent,
                };
                return responseErrorRun;
            }
            return null; // unknown error occured
        }

        /// <summary>
        /// Every request gets the JSON content type, the bearer key, and the OpenAI-Beta header
        /// that opts into version 2 of the Assistants API used by the thread, message and run
        /// endpoints.
        /// </summary>
        private void AddHeaders(RestRequest request)
        {
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + OpenAPIKey);
            request.AddHeader("OpenAI-Beta", "assistants=v2");
        }
        /// <summary>
        /// Retrieve the state of a run.
        /// </summary>
        /// <param name="thread_id">The ID of the thread that was run.</param>
        /// <param name="run_id">Get the ID of the run that you want to retrieve. This is returned from the Create Run function.</param>
        /// <returns></returns>
        public async Task<CreateRunResponse?> RetreiveRun(string thread_id, string run_id)
        {
            // The run is read into the same CreateRunResponse shape that CreateRun returns, so
            // status and last_error can be checked alike; any failure gives null.
            var client = new RestClient(BaseUrl);
            var request = new RestRequest("/v1/threads/" + thread_id + "/runs/" + run_id, Method.Get);

            AddHeaders(request);

            var response = await client.ExecuteAsync(request);

            if (response.IsSuccessful)
            {
                ArgumentNullException.ThrowIfNull(response.Content);

                var responseData = JsonConvert.DeserializeObject<CreateRunResponse>(response.Content);
                if (responseData != null)
                    return responseData;
            }
            return null;
        }

        /// <summary>
        /// Each call reads the run once and maps its status without waiting, so repeating the call
        /// and any delay between calls are left to the caller.
        /// </summary>
        public async Task<RunResponseResult> GetRunMessageWithStatus(string threadId, string runId)
        {
            var result = new RunResponseResult();

            var runResult = await RetreiveRun(threadId, runId);
            // When the run can't be read, Status keeps its default of 0 and only ErrorMessage
            // marks the failure.
            if (runResult == null)
            {
                return result.SetErrorMessage("Unknown error happened - no prompt return");
            }

            var status = runResult.status;
            // Any status other than a final one, such as queued or in progress, is
            // reported as Processing for the caller to poll again.
            if (status == "failed" || status == "cancelled" || status == "expired" || status == "incomplete")
            {
                result.Status = RunStatusEnum.Failed;
                // last_error goes into the text as is; when it is null the message is just "Prompt
                // failure: ".
                return result.SetErrorMessage($"Prompt failure: {runResult.last_error}");
            }

            if (status == "completed")
            {
                result.Status = RunStatusEnum.Completed;
                // Status is set to Completed before the lookup. If no message for this run is
                // found, or it yields no text, the result stays Completed but has Success false
                // with "Unknown server error".
                MessageResponse? responseMessage = await GetMessageFromRun(threadId, runId);
                if (responseMessage != null)
                {
                    // Response is whatever GetFirstMessage returns for the matching message; a
                    // null there is handled as the failure below.
                    var content = responseMessage.GetFirstMessage();
                    if (content != null)
                    {
                        result.Response = content;
                        return result;
                    }
                }
                return result.SetErrorMessage("Unknown server error");
            }
            result.Status = RunStatusEnum.Processing;
            return result;
        }


        /// <summary>
        /// Get the messages related to the Run.
        /// </summary>
        /// <param name="thread_id">The thread ID</param>
        /// <param name="run_id">The RunID that we are looking for.</param>
        /// <returns>null if the messages are not found</returns>
        public async Task<MessageResponse?> GetMessageFromRun(string thread_id, string run_id)
        {
            // Scans every listed message of the thread and returns the first whose run_id equals
            // run_id.
            ArgumentNullException.ThrowIfNull(thread_id, nameof(thread_id));

            var messages = await ListMessages(thread_id);
            foreach (var message in messages)
            {
                // Interpolation turns a null message or a null run_id into "", so messages with no
                // run, such as the user's own, never match a non-empty run_id.
                var messageRunId = $"{message?.run_id}";
                if (messageRunId == run_id)
                {
                    return message;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// No member has the value 0, so a result whose Status was never set matches none of these.
    /// </summary>
    public enum RunStatusEnum
    {
        Failed = -1,
        Completed = 1,
        Processing = 2
    }

    public class RunResponseResult
    {
        /// <summary>
        /// Success is derived, not stored: it is true exactly while ErrorMessage is null, so
        /// setting any string, even an empty one, marks the result as failed.
        /// </summary>
        public bool Success { get { return this.ErrorMessage == null; } }
        public string? ErrorMessage { get; set; }

        public string? Response { get; set; }

        /// <summary>
        /// Only code in this assembly can set the status; outside callers can read it but not
        /// change it.
        /// </summary>
        public RunStatusEnum Status { get; internal set; }

        /// <summary>
        /// Returns the same instance, so a method can record the error and return it in one
        /// statement.
        /// </summary>
        internal RunResponseResult SetErrorMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
            return this;
        }

    }
}
