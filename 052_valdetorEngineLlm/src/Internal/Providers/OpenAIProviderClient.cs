/*
 * Sends chat completions through the OpenAI .NET SDK and lists models over plain HTTP. SendAsync
 * builds a ChatClient, converts the messages and options, awaits the completion and maps its first
 * text part, tool calls, usage and finish reason into an LLMResponse. An LLMException passes
 * through unchanged. Any other failure is wrapped in a ProviderException that names the endpoint
 * and the model. GetAvailableModelsAsync reads the provider's models list and gives each entry
 * fixed default capabilities and a family inferred from its id.
 */
#pragma warning disable OPENAI001 // reasoning-effort options are marked for evaluation in the OpenAI package
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using OpenAI;
using OpenAI.Chat;
using valdetor.Engine.Llm.Exceptions;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Internal.Providers
{
	internal class OpenAIProviderClient : IProviderClient
	{
		public ProviderType Type => ProviderType.OpenAI;

		public async Task<LLMResponse> SendAsync(
			LLMProvider provider,
			string providerModelName,
			List<LLMMessage> messages,
			LLMOptions options,
			CancellationToken cancellationToken)
		{
			// The stopwatch stops right after the provider call, so ResponseTime covers setup and
			// the network round trip but not the mapping of the response.
			var stopwatch = Stopwatch.StartNew();
			try
			{
				var chatClient = CreateChatClient(provider, providerModelName);
				var chatMessages = ConvertMessages(messages);
				var chatOptions = CreateChatOptions(options);

				var completion = await chatClient.CompleteChatAsync(chatMessages, chatOptions, cancellationToken).ConfigureAwait(false);
				stopwatch.Stop();

				var content = "";
				try
				{
					if (completion?.Value?.Content != null && completion.Value.Content.Count > 0)
					{
						var firstPart = completion.Value.Content[0];
						content = firstPart?.Text ?? "";
					}

					// This throws only when the completion has no content parts and no tool calls.
					// A first part whose text is empty still counts as content, and content stays
					// "".
					var hasContent = completion?.Value?.Content != null && completion.Value.Content.Count > 0;
					var hasToolCalls = completion?.Value?.ToolCalls != null && completion.Value.ToolCalls.Count > 0;

					if (string.IsNullOrEmpty(content) && !hasToolCalls && !hasContent)
					{
						var debugInfo = $"Completion: {completion?.ToString() ?? "null"}, " +
									   $"Value: {completion?.Value?.ToString() ?? "null"}, " +
									   $"Content count: {completion?.Value?.Content?.Count ?? 0}";
						throw new LLMException($"Empty response from provider. Debug: {debugInfo}");
					}
				}
				catch (Exception ex)
				{
					// Every exception raised in this block is replaced by an LLMException with
					// this message, including the empty-response one thrown just above.
					throw new LLMException($"Failed to extract content from response: {ex.Message}. Completion: {completion?.ToString() ?? "null"}");
				}
				var usage = completion?.Value?.Usage;

				List<LLMToolCall> toolCalls = null;
				if (completion?.Value?.ToolCalls != null && completion.Value.ToolCalls.Count > 0)
				{
					toolCalls = new List<LLMToolCall>();
					foreach (var toolCall in completion.Value.ToolCalls)
					{
						toolCalls.Add(new LLMToolCall
						{
							Id = toolCall.Id,
							Type = "function",
							Function = new LLMFunctionCall
							{
								Name = toolCall.FunctionName,
								Arguments = toolCall.FunctionArguments.ToString()
							}
						});
					}
				}

				// ModelId is left empty. Token counts the provider did not report become 0.
				var response = new LLMResponse
				{
					Content = content,
					Usage = new LLMUsage
					{
						InputTokens = usage?.InputTokenCount ?? 0,
						OutputTokens = usage?.OutputTokenCount ?? 0,
						TotalTokens = usage?.TotalTokenCount ?? 0
					},
					ModelId = string.Empty,
					ProviderId = provider.ProviderId,
					ProviderModelName = providerModelName,
					ResponseTime = stopwatch.Elapsed,
					ToolCalls = toolCalls,
					FinishReason = completion?.Value?.FinishReason.ToString()
				};

				return response;
			}
			catch (LLMException)
			{
				throw;
			}
			catch (System.ClientModel.ClientResultException ex)
			{
				var httpStatus = ex.Status;
				var errorDetail = $"HTTP {httpStatus}";
				if (ex.Message != null)
				{
					errorDetail += $" - {ex.Message}";
				}

				// If BaseUrl is blank, the message names the SDK's default endpoint, which matches
				// the client that CreateChatClient builds.
				var endpoint = !string.IsNullOrWhiteSpace(provider.BaseUrl) ? provider.BaseUrl : "https://api.openai.com (default)";
				throw new ProviderException(provider.ProviderId, provider.Type.ToString(),
					$"{errorDetail} | Endpoint: {endpoint} | Model: {providerModelName}", ex);
			}
			catch (Exception ex)
			{
				var endpoint = !string.IsNullOrWhiteSpace(provider.BaseUrl) ? provider.BaseUrl : "https://api.openai.com (default)";
				throw new ProviderException(provider.ProviderId, provider.Type.ToString(),
					$"{ex.Message} | Endpoint: {endpoint} | Model: {providerModelName}", ex);
			}
		}

		private List<ChatMessage> ConvertMessages(List<LLMMessage> messages)
		{
			var chatMessages = new List<ChatMessage>();

			foreach (var msg in messages)
			{
				ChatMessage chatMessage;

				// A message with any content parts always becomes a user message, whatever its
				// Role is. Parts that are neither non-empty text nor an image with a URL are
				// dropped.
				if (msg.ContentParts != null && msg.ContentParts.Any())
				{
					var contentParts = new List<ChatMessageContentPart>();

					foreach (var part in msg.ContentParts)
					{
						if (part.Type == "text" && !string.IsNullOrEmpty(part.Text))
						{
							contentParts.Add(ChatMessageContentPart.CreateTextPart(part.Text));
						}
						else if (part.Type == "image_url" && part.ImageUrl != null && !string.IsNullOrEmpty(part.ImageUrl.Url))
						{
							if (part.ImageUrl.Url.StartsWith("data:"))
							{
								// The part after the first comma is treated as the base64 payload.
								// For example, "data:image/jpeg;base64,<payload>" yields
								// "<payload>", and the media type becomes image/jpeg.
								var base64Data = part.ImageUrl.Url.Split(',')[1];
								var imageBytes = Convert.FromBase64String(base64Data);
								var binaryData = BinaryData.FromBytes(imageBytes);

								// The media type is chosen by a substring match anywhere in the
								// URL. It defaults to PNG when none of the listed types appears.
								var mediaType = "image/png";
								if (part.ImageUrl.Url.Contains("image/jpeg") || part.ImageUrl.Url.Contains("image/jpg"))
									mediaType = "image/jpeg";
								else if (part.ImageUrl.Url.Contains("image/gif"))
									mediaType = "image/gif";
								else if (part.ImageUrl.Url.Contains("image/webp"))
									mediaType = "image/webp";

								// An empty Detail falls back to "auto". Any other string is passed
								// to the SDK as the detail level.
								var detailLevelStr = string.IsNullOrEmpty(part.ImageUrl.Detail) ? "auto" : part.ImageUrl.Detail;
								var detailLevel = (ChatImageDetailLevel)detailLevelStr;
								contentParts.Add(ChatMessageContentPart.CreateImagePart(binaryData, mediaType, detailLevel));
							}
							else
							{
								var detailLevelStr = string.IsNullOrEmpty(part.ImageUrl.Detail) ? "auto" : part.ImageUrl.Detail;
								var detailLevel = (ChatImageDetailLevel)detailLevelStr;
								contentParts.Add(ChatMessageContentPart.CreateImagePart(new Uri(part.ImageUrl.Url), detailLevel));
							}
						}
					}

					chatMessage = ChatMessage.CreateUserMessage(contentParts);
				}
				else
				{
					switch (msg.Role)
					{
						case LLMMessageRole.System:
							chatMessage = ChatMessage.CreateSystemMessage(msg.Content);
							break;
						case LLMMessageRole.User:
							chatMessage = ChatMessage.CreateUserMessage(msg.Content);
							break;
						case LLMMessageRole.Assistant:
							// An assistant message that carries tool calls is sent with only those
							// calls. Its Content is not included.
							if (msg.ToolCalls != null && msg.ToolCalls.Any())
							{
								var toolCalls = msg.ToolCalls.Select(tc => ChatToolCall.CreateFunctionToolCall(
									tc.Id,
									tc.Function.Name,
									System.BinaryData.FromString(tc.Function.Arguments))).ToList();
								chatMessage = new AssistantChatMessage(toolCalls);
							}
							else
							{
								chatMessage = ChatMessage.CreateAssistantMessage(msg.Content);
							}
							break;
						case LLMMessageRole.Tool:
							// A null ToolCallId is sent as an empty string.
							chatMessage = ChatMessage.CreateToolMessage(msg.ToolCallId ?? "", msg.Content);
							break;
						default:
							throw new LLMException($"Unknown message role: {msg.Role}");
					}
				}

				chatMessages.Add(chatMessage);
			}

			return chatMessages;
		}

		private ChatCompletionOptions CreateChatOptions(LLMOptions options)
		{
			var chatOptions = new ChatCompletionOptions();

			// Null options yield SDK defaults. Each value below is copied only when it is set.
			if (options == null) return chatOptions;

			if (options.Temperature.HasValue)
				chatOptions.Temperature = options.Temperature.Value;

			if (options.MaxTokens.HasValue)
				chatOptions.MaxOutputTokenCount = options.MaxTokens.Value;

			if (options.TopP.HasValue)
				chatOptions.TopP = options.TopP.Value;

			if (options.FrequencyPenalty.HasValue)
				chatOptions.FrequencyPenalty = options.FrequencyPenalty.Value;

			if (options.PresencePenalty.HasValue)
				chatOptions.PresencePenalty = options.PresencePenalty.Value;

			if (options.StopSequences != null && options.StopSequences.Any())
			{
				foreach (var sequence in options.StopSequences)
					chatOptions.StopSequences.Add(sequence);
			}

			if (!string.IsNullOrEmpty(options.ResponseFormat))
			{
				// Only "json_object" changes the format. Any other non-empty value is ignored.
				if (options.ResponseFormat == "json_object")
					chatOptions.ResponseFormat = ChatResponseFormat.CreateJsonObjectFormat();
			}

			if (options.Tools != null && options.Tools.Any())
			{
				foreach (var tool in options.Tools)
				{
					// The parameters object is serialized to JSON to form the tool's schema.
					var chatTool = ChatTool.CreateFunctionTool(
						tool.Function.Name,
						tool.Function.Description,
						BinaryData.FromObjectAsJson(tool.Function.Parameters));
					chatOptions.Tools.Add(chatTool);
				}

				// ToolChoice is applied only when at least one tool is present. The values "none",
				// "auto" and "required" map to their modes. Any other value is taken as the name
				// of a function the model must call.
				if (!string.IsNullOrEmpty(options.ToolChoice))
				{
					if (options.ToolChoice == "none")
						chatOptions.ToolChoice = ChatToolChoice.CreateNoneChoice();
					else if (options.ToolChoice == "auto")
						chatOptions.ToolChoice = ChatToolChoice.CreateAutoChoice();
					else if (options.ToolChoice == "required")
						chatOptions.ToolChoice = ChatToolChoice.CreateRequiredChoice();
					else
						chatOptions.ToolChoice = ChatToolChoice.CreateFunctionChoice(options.ToolChoice);
				}
			}

			if (!string.IsNullOrEmpty(options.ReasoningEffort))
			{
				try
				{
					// The match ignores case, so "High" maps to High. Unrecognized values leave
					// the reasoning effort unset, and any exception here is swallowed.
					var effort = options.ReasoningEffort.ToLowerInvariant() switch
					{
						"low" => ChatReasoningEffortLevel.Low,
						"medium" => ChatReasoningEffortLevel.Medium,
						"high" => ChatReasoningEffortLevel.High,
						_ => (ChatReasoningEffortLevel?)null
					};

					if (effort.HasValue)
					{
						chatOptions.ReasoningEffortLevel = effort.Value;
					}
				}
				catch (Exception)
				{
				}
			}

			return chatOptions;
		}

		private ChatClient CreateChatClient(LLMProvider provider, string modelName)
		{
			if (!string.IsNullOrWhiteSpace(provider.BaseUrl))
			{
				// The trailing slash is trimmed, and "/v1" is appended unless the URL already ends
				// in "/v1" or "/openai". For example, a base ending in "/api/" becomes
				// ".../api/v1".
				var baseUrl = provider.BaseUrl.TrimEnd('/');
				if (!baseUrl.EndsWith("/v1") && !baseUrl.EndsWith("/openai"))
				{
					baseUrl = baseUrl + "/v1";
				}

				// A placeholder key is used when ApiKey is blank, so the credential always gets a
				// non-empty string.
				var credential = new System.ClientModel.ApiKeyCredential(
					string.IsNullOrWhiteSpace(provider.ApiKey) ? "not-needed" : provider.ApiKey
				);

				var clientOptions = new OpenAIClientOptions
				{
					Endpoint = new Uri(baseUrl)
				};

				return new ChatClient(modelName, credential, clientOptions);
			}

			// Without a BaseUrl, the SDK's default endpoint is used with the provider's key.
			return new ChatClient(modelName, provider.ApiKey);
		}

		public async Task<IEnumerable<LLMModel>> GetAvailableModelsAsync(LLMProvider provider, CancellationToken cancellationToken)
		{
			try
			{
				var baseUrl = !string.IsNullOrWhiteSpace(provider.BaseUrl)
					? provider.BaseUrl.TrimEnd('/')
					: "https://api.openai.com";

				// Here only a "/v1" suffix is recognized. A base ending in "/openai" therefore
				// gets "/v1/models" appended, unlike the chat endpoint built in CreateChatClient.
				var endpoint = baseUrl.EndsWith("/v1") ? baseUrl + "/models" : baseUrl + "/v1/models";

				// A new HttpClient with a 300-second timeout is created and disposed on each call.
				// The bearer header is added only when a key is set.
				using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(300) };
				if (!string.IsNullOrWhiteSpace(provider.ApiKey))
				{
					httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + provider.ApiKey);
				}

				var response = await httpClient.GetAsync(endpoint, cancellationToken).ConfigureAwait(false);
				response.EnsureSuccessStatusCode();

				var json = await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>(cancellationToken).ConfigureAwait(false);
				// The response must be a JSON object with a "data" array whose items have an "id"
				// string. Items with an empty id are skipped.
				var dataArray = json.GetProperty("data");

				var models = new List<LLMModel>();
				foreach (var item in dataArray.EnumerateArray())
				{
					var modelId = item.GetProperty("id").GetString();
					if (!string.IsNullOrEmpty(modelId))
					{
						models.Add(new LLMModel
						{
							ModelId = modelId,
							DisplayName = modelId,
							ProviderId = provider.ProviderId,
							ProviderModelName = modelId,
							ModelFamily = InferModelFamily(modelId),
							Capabilities = new ModelCapabilities
							{
								SupportsSystemMessages = true,
								SupportsTemperature = true,
								SupportsTopP = true,
								MaxContextTokens = 128000,
								MaxOutputTokens = 16000
							}
						});
					}
				}

				return models;
			}
			catch (Exception ex)
			{
				// Any failure, whether HTTP status, network or JSON shape, surfaces as a
				// ProviderException prefixed with "Failed to get models".
				throw new ProviderException(provider.ProviderId, provider.Type.ToString(),
					$"Failed to get models: {ex.Message}", ex);
			}
		}

		private static ModelFamily InferModelFamily(string modelId)
		{
			var lower = modelId.ToLowerInvariant();
			// The first match wins, so the order matters: "claude-3" would also match
			// "claude-3-5-sonnet", which is why Claude3_5 is checked first. An id matching nothing
			// is Custom.
			if (lower.Contains("gpt-5") || lower.Contains("o1") || lower.Contains("o3"))
				return ModelFamily.GPT5;
			if (lower.Contains("gpt-4.1"))
				return ModelFamily.GPT41;
			if (lower.Contains("gpt-4o"))
				return ModelFamily.GPT4o;
			if (lower.Contains("claude-3-5") || lower.Contains("claude-3.5"))
				return ModelFamily.Claude3_5;
			if (lower.Contains("claude-3"))
				return ModelFamily.Claude3;
			return ModelFamily.Custom;
		}
	}
}
