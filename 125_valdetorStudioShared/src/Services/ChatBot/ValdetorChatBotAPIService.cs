/*
 * Sends a user prompt with the tenant and user IDs to a remote chatbot API, turns the block JSON
 * it returns into an engine block, and validates that block against a case view. The validation
 * outcome is posted back to the API, and the caller gets a result object. A second public call
 * posts like or dislike feedback for a prompt entity. All requests share one HttpClient: its base
 * address is set once in the constructor, and its Authorization header is rebuilt from the tenant
 * before each call. Failures are caught and returned as result objects rather than thrown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Api.Dto;
using valdetor.Authorization;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace valdetor.Studio.Shared.Services.ChatBot
{
    public class ValdetorChatBotAPIService
    {
        /// <summary>
        /// The injected client is changed by this class. Its base address is set here, and its
        /// default headers are rewritten on each call, so every request carries the credentials of
        /// the tenant used most recently.
        /// </summary>
        private readonly HttpClient client;

        public ValdetorChatBotAPIService(HttpClient client, IWebHostEnvironment hostEnvironment)
        {
            this.client = client;
            // Only the Development environment selects the development endpoint; every other
            // environment name uses the production endpoint.
            var baseUrl = hostEnvironment.IsDevelopment() ? "https://dev-api.blockassistant.example" : "https://api.blockassistant.example";
            client.BaseAddress = new Uri(baseUrl);
        }

        /// <summary>
        /// Possible outcomes are Failed with HandledError when the reply has no prompt id, the
        /// API's own status when it reports no success, and Success or ValidationFailed after local
        /// validation. Any exception, including blank tenant credentials, becomes Failed with
        /// Exception set.
        /// </summary>
        public async System.Threading.Tasks.Task<ValdetorChatBotBlockResults> ExecutePrompt(string promptText, TblTenant tenant, Guid? userId, SuperCaseView caseView)
        {
            try
            {
                //for some reason chat gpt returns results with many new lines
                //replacing all new lines with empty string, as this fix proofing our calls
                promptText = promptText?.Replace("\n", "").Replace("\r", "").Trim();
                var blockQueryRequest = new ChatBotBlockQueryRequest
                {
                    Prompt = promptText,
                    TenantId = tenant?.TenantId,
                    UserId = userId,
                };

                // Throws UnauthorizedAccessException when the tenant name or secret resolves to
                // blank credentials; the catch below turns that into a Failed result.
                client.DefaultRequestHeaders.Authorization = GetAuthorizationHeader(tenant);

                // The header is replaced on the shared client, so later requests carry a single
                // X-product-name value.
                client.DefaultRequestHeaders.Remove("X-product-name");
                client.DefaultRequestHeaders.Add("X-product-name", CyraNexStaticInfo.IsDesktop ? "Desktop" : "Enterprise");

                var response = await client.PostAsJsonAsync($"ChatBot/ExecuteChatBotBlockQuery", blockQueryRequest);

                // A non-success status throws here, so only 2xx bodies are deserialized.
                response.EnsureSuccessStatusCode();

                var blockReturn = await response.Content.ReadFromJsonAsync<ChatBotBlockReturn>();

                // Covers both a null body and a body without a prompt id. This check must come
                // first because the later steps read ChatPromptId.Value.
                if (blockReturn?.ChatPromptId == null)
                {
                    return new ValdetorChatBotBlockResults
                    {
                        Status = ChatBotReturnStatus.Failed,
                        HandledError = true,
                        ErrorMessage = $"Content from api call {client.BaseAddress}/ChatBot/ExecuteChatBotBlockQuery is null.",
                    };
                }

                if (!blockReturn.Success)
                {
                    return new ValdetorChatBotBlockResults
                    {
                        Status = blockReturn.Status,
                        HandledError = true,
                        ErrorMessage = blockReturn.ErrorMessage,
                        ChatPromptId = blockReturn.ChatPromptId,
                    };
                }

                // Conversion never throws; every problem comes back inside the tuple, with an
                // upper-case result text such as "ERROR".
                var conversionResults = GenerateBlockFromJsonString(blockReturn.Block, caseView);

                // The outcome is reported before either return below, whether the block is valid
                // or not. The saved block JSON is sent only when a block exists, and failures of
                // this report never change the result.
                await UpdatePromptWithValidationResult(blockReturn.ChatPromptId.Value,
                    new ValidationResultRequest(conversionResults.validationResult, conversionResults.block?.SaveToJson(), conversionResults.validationChangelog, conversionResults.responseMessage), 
                    tenant);

                if (conversionResults.isValid)
                {
                    return new ValdetorChatBotBlockResults
                    {
                        Status = ChatBotReturnStatus.Success,
                        Block = conversionResults.block,
                        ChatPromptId = blockReturn.ChatPromptId,
                        ValidationResult = conversionResults.validationResult,
                        ValidationChangelog = conversionResults.validationChangelog,
                    };
                }
                else
                {
                    return new ValdetorChatBotBlockResults
                    {
                        Status = ChatBotReturnStatus.ValidationFailed,
                        HandledError = true,
                        ErrorMessage = conversionResults.responseMessage,
                        ChatPromptId = blockReturn.ChatPromptId,
                        ValidationResult = conversionResults.validationResult,
                        ValidationChangelog = conversionResults.validationChangelog,
                    };
                }
            }
            catch (Exception ex)
            {
                return new ValdetorChatBotBlockResults
                {
                    Status = ChatBotReturnStatus.Failed,
                    Exception = ex
                };
            }
        }

        /// <summary>
        /// Success is true only for a 200 OK response. Another 2xx code reaches the else branch,
        /// whose exception is caught, so the result is Success false with that exception attached,
        /// as it is for credential or HTTP errors.
        /// </summary>
        public async System.Threading.Tasks.Task<ValdetorChatBotFeedbackResults> UpdatePromptFeedback(Guid entityId, TblTenant tenant, bool userLike, string feedBackText)
        {
            try
            {
                var feedbackRequest = new ChatBotFeedbackRequest(userLike, feedBackText);

                client.DefaultRequestHeaders.Authorization = GetAuthorizationHeader(tenant);

                // The entity id is sent as a query string parameter, and the like flag and text go
                // in the JSON body.
                var response = await client.PostAsJsonAsync($"ChatBot/Feedback/entityId?entityId={entityId}", feedbackRequest);

                response.EnsureSuccessStatusCode();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return new ValdetorChatBotFeedbackResults { Success = true };
                }
                else
                {
                    throw new ArgumentNullException("result", $"Return from api call {client.BaseAddress}/ChatBot/Feedback is {response.StatusCode}.");
                }

            }
            catch (Exception ex)
            {
                return new ValdetorChatBotFeedbackResults
                {
                    Exception = ex,
                    Success = false
                };
            }
        }

        /// <summary>
        /// Neither HTTP errors nor exceptions reach the caller, and the response status is not
        /// read.
        /// </summary>
        private async System.Threading.Tasks.Task UpdatePromptWithValidationResult(int promptId, ValidationResultRequest validationResultRequest, TblTenant tenant)
        {
            try
            {
                client.DefaultRequestHeaders.Authorization = GetAuthorizationHeader(tenant);

                var response = await client.PostAsJsonAsync($"ChatBot/ValidationResult/{promptId}", validationResultRequest);
            }
            catch
            {
            }
        }

        (BaseBlock block, string responseMessage, string validationChangelog, bool isValid, string validationResult) GenerateBlockFromJsonString(string blockJson, SuperCaseView caseView)
        {
            // Returns the block only when it is valid. The response message carries the error
            // text, the changelog holds suggested changes joined by CRLF, and the last element is
            // the upper-cased result name.
            try
            {
                // When no settings object is produced, the method skips to the "Block Settings is
                // null" return at its end.
                var settingsObj = BaseBlock.ConvertToSettingsObject(blockJson);

                if (settingsObj != null)
                {
                    var block = BlockFactory.CreateBlockFromSetting(
                        settingsObj,
                        null);

                    if (block == null)
                    {
                        return (null, "Couldn't create a block from settings", default, false, "ERROR");
                    }
                    
                    // The block is tried as a calculator block first and then as a filter block,
                    // and the validator of whichever type it is runs against the case view.
                    var validationResult = (block as CalculatorBlock)?.Calculator?.ValidateAndSuggest(caseView) ??
                                           (block as FilterBlock)?.Filter?.ValidateAndSuggest(caseView);

                    if (validationResult.ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Success)
                    {
                        // A first pass of Success is not the final word: the raw JSON is refined
                        // and checked again, and only a Warning or an Error left after refining
                        // turns the result into a failure.
                        var blockValidationResult = BlockValidator.ValidateAndRefineJson(caseView, blockJson);

                        // Both Warning and Error fail the block. It is dropped, and the first
                        // refine message, or null if there is none, becomes the response message.
                        if (blockValidationResult.ExecutionResult == BlockResultTypeEnum.Warning ||
                            blockValidationResult.ExecutionResult == BlockResultTypeEnum.Error)
                        {
                            return (null,
                                    blockValidationResult.ErrorMessages.FirstOrDefault(),
                                    null,
                                    false,
                                    blockValidationResult.ExecutionResult.ToString().ToUpper());
                        }
                        else
                        {
                            // Here the result text comes from the refine step rather than the
                            // first pass, for example "SUCCESS".
                            return (block,
                                    null,
                                    null,
                                    true,
                                    blockValidationResult.ExecutionResult.ToString().ToUpper());
                        }
                    }
                    else if(validationResult.ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.SuccessWithChanges ||
                            validationResult.ValidationAndSuggestionResult == ValidationAndSuggestionResultEnum.Suggestions)
                    {
                        // Suggested operator settings are applied to the block before it is
                        // returned, so the caller receives the adjusted block.
                        if (validationResult.SuggestedOperatorSettings != null)
                        {
                            block.LoadOperatorSettingsFromString(validationResult.SuggestedOperatorSettings);
                        }

                        // A null or empty change list gives a null changelog; ["a","b"] gives
                        // "a\r\nb". The block was already checked for null above, so the validity
                        // flag is true here.
                        return (
                            block,
                            null,
                            validationResult.ChangedList?.Any() != true ? null : string.Join("\r\n", validationResult.ChangedList),
                            block != null,
                            validationResult.ValidationAndSuggestionResult.ToString().ToUpper());
                    }
                    else //invalid result
                    {
                        // Any other enum value counts as invalid: no block is returned, and the
                        // validator's error message is passed through.
                        return (null,
                                validationResult.ErrorMessage,
                                validationResult.ChangedList?.Any() != true ? null : string.Join("\r\n", validationResult.ChangedList),
                                false,
                                validationResult.ValidationAndSuggestionResult.ToString().ToUpper());
                    }
                }

                return (null, "Block Settings is null cant convert json to block settings object.", default, false, "ERROR");
            }
            catch (Exception ex)
            {
                // The exception message becomes the response message, so ExecutePrompt reports it
                // as ValidationFailed rather than Failed.
                return (null, ex.Message, default, false, "ERROR");
            }
        }

        AuthenticationHeaderValue GetAuthorizationHeader(TblTenant tenant)
        {
            // A null tenant passes a null name and secret, which leads to the exception below.
            var authInfo = AuthHelper.GetAuthInfo(tenant?.Name, tenant?.ApiSecret);

            if (string.IsNullOrWhiteSpace(authInfo.Username) || string.IsNullOrWhiteSpace(authInfo.Password))
            {
                throw new UnauthorizedAccessException("Unable to authorize user please check username and password.");
            }

            // Basic authentication encodes "username:password" as ASCII bytes in Base64, so "a:b"
            // becomes "YTpi". Characters outside ASCII are encoded as '?'.
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(authInfo.Username + ":" + authInfo.Password)));
        }
    }
}
