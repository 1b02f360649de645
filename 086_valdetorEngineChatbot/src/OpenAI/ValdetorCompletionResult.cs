/*
 * Holds the raw JSON from a chat completion call, along with success state, an error message and
 * an optional replacement text, and turns it into text or a block. GetBestResponse returns
 * FixedCompletion when the call succeeded and one is set. Otherwise it deserializes Content as a
 * chat completion and takes the first choice's message. GetBestBlockResponse hands that text to
 * ValdetorOperatorFactory, and GetBlock builds a FilterBlock or CalculatorBlock from it, returning
 * failures through BlockReturn.Error. GetCompletionId and GetCompletionModel read the older
 * CompletionRootobject shape and parse Content again on each call.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Chatbot.OpenAI.Models;
using valdetor.Engine.Chatbot.OpenAI.ModelsNew;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace valdetor.Engine.Chatbot.OpenAI
{
    public class ValdetorCompletionResult
    {

        /// <summary>
        /// The original content.
        /// </summary>
        public string Content { get; internal set; }

        /// <summary>
        /// If the result was successful or not.
        /// </summary>
        public bool Success { get; internal set; }

        /// <summary>
        /// Get the error
        /// </summary>
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// The fixed completion
        /// </summary>
        public string FixedCompletion { get; internal set; }

        /// <summary>
        /// Content is parsed again on every call and nothing is cached, so each accessor that uses
        /// this pays for a full deserialization.
        /// </summary>
        public CompletionRootobject GetCompletionObject()
        {
            if (Content == null)
                return null;

            CompletionRootobject result = JsonConvert.DeserializeObject<CompletionRootobject>(Content);

            return result;
        }

        /// <summary>
        /// Get the best response from the Chat GPT
        /// </summary>
        /// <returns></returns>
        public string GetBestResponse()
        {
            // FixedCompletion is used only when Success is true; when Success is false, Content is
            // still parsed and its text returned.
            if (Success && FixedCompletion != null)
                return FixedCompletion;

            if (Content == null)
                return null;

            // Deserialize to the new ChatCompletionResponse model
            ChatCompletionResponse? response = JsonConvert.DeserializeObject<ChatCompletionResponse>(Content);
            if (response == null)
                return null;
            // A missing Choices array throws here, but an empty array throws from the index on the
            // next line, so callers get different exception types for the two cases.
            ArgumentNullException.ThrowIfNull(response.Choices);

            // Get the first choice from the response
            ModelsNew.Choice? choice = response.Choices[0];
            ArgumentNullException.ThrowIfNull(choice);

            // Get the message content from the choice
            Message? message = choice.Message;
            ArgumentNullException.ThrowIfNull(message);

            // The message content may itself be null, and callers such as GetBestBlockResponse
            // treat that the same as no response.
            string fullText = message.Content;

            return fullText;
        }

        /// <summary>
        /// Get the best response from the Chat GPT
        /// </summary>
        /// <returns></returns>
        public string GetBestResponse_old()
        {
            // Unlike GetBestResponse, this version returns null whenever Success is false, even if
            // Content holds text.
            if (Success)
            {
                if (FixedCompletion != null)
                    return FixedCompletion;

                string fullText = null;
                string json = null;

                try
                {
                    CompletionRootobject result = GetCompletionObject();

                    if (result != null)
                        if (result.choices != null)
                            if (result.choices.Length > 0)
                            {
                                fullText = result.choices[0].text;
                                ArgumentNullException.ThrowIfNull(fullText);

                                // Text before a "####" marker is treated as JSON and re-indented.
                                // For example, "{\"a\":1}####notes" gives position 7, so
                                // "{\"a\":1}" is parsed and returned indented. A marker at
                                // position 0 or no marker returns the whole text unchanged.
                                int position = fullText.IndexOf("####");
                                if (position > 0)
                                {
                                    json = fullText.Substring(0, position).Trim();
                                    string parsedJson = JToken.Parse(json).ToString(Newtonsoft.Json.Formatting.Indented);


                                    return parsedJson;
                                }
                                else
                                    return fullText;
                            }
                }
                catch (Exception ex)
                {
                    // The JSON slice is reported if one was cut, otherwise the full text, followed
                    // by the exception message. The result is a string, not null, so callers
                    // cannot tell it from a normal response by null checks.
                    string jsonabc = json ?? fullText;
                    return "Error parsing JSON: " + Environment.NewLine + jsonabc + Environment.NewLine + ex.Message;
                }
            }

            // Also reached when Content parses but has no choices.
            return null;
        }

        /// <summary>
        /// Try to get the Block from the block
        /// </summary>
        /// <returns></returns>
        public ValdetorBlockLanguage GetBestBlockResponse()
        {
            string json = GetBestResponse();
            if (json == null)
                return null;
            else
                return valdetor.Engine.Blocks.ValdetorOperatorFactory.ConvertJsonStringToValdetorBlockLanguage(json);
        }

        public BlockReturn GetBlock()
        {
            BlockReturn result = new BlockReturn();

            try
            {
                ValdetorBlockLanguage block = GetBestBlockResponse();

                // A null block and a block without BlockSettings both produce this same error.
                if (block?.BlockSettings == null)
                    return result.Error("Couldn't convert to a block");

                // The switch matches the type name as a case-sensitive string, so BlockTypeName
                // must be exactly "FilterBlock" or "CalculatorBlock".
                switch (block.BlockTypeName)
                {
                    case nameof(FilterBlock):
                        ValdetorFilterReturn filterCreate = ValdetorOperatorFactory.CreateFilterFromJson(block);
                        if (filterCreate.Success == false)
                            return result.Error(filterCreate.ErrorMessage);
                        FilterBlock filterBlock = new FilterBlock() { Filter = filterCreate.Filter };
                        result.Block = filterBlock;
                        result.Success = true;
                        return result;

                    case nameof(CalculatorBlock):
                        ValdetorCalculatorReturn calcCreate = ValdetorOperatorFactory.CreateCalculatorFromJson(block);
                        if (calcCreate.Success == false)
                            return result.Error(calcCreate.ErrorMessage);
                        CalculatorBlock calcBlock = new CalculatorBlock() { Calculator = calcCreate.Calculator };
                        result.Block = calcBlock;
                        result.Success = true;
                        return result;

                    // Any other type name falls through to the generic error returned after the
                    // try block.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown while parsing, including the ArgumentNullException checks in
                // GetBestResponse, are turned into an error result here instead of propagating.
                return result.Error(ex.Message);
            }

            return result.Error("Unknown block error");
        }




        /// <summary>
        /// On success this shows the raw Content, not the text from GetBestResponse.
        /// </summary>
        public override string ToString()
        {
            if (Success)
                return "Success: " + Content;
            else
                return "Error: " + ErrorMessage;
        }

        /// <summary>
        /// Reads the id from the older model shape; returns null only when Content is null.
        /// </summary>
        public string GetCompletionId()
        {
            CompletionRootobject result = GetCompletionObject();
            if (result == null)
                return null;

            return result.id;
        }

        public string GetCompletionModel()
        {
            CompletionRootobject result = GetCompletionObject();
            if (result == null)
                return null;

            return result.model;
        }

    }
}
