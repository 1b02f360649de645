/*
 * Records a chatbot prompt in the database, sends it to an OpenAI completion helper, turns the
 * best reply into an engine block and stores each stage's outcome against the prompt's row.
 * ExecuteChatBotBlockQuery drives the flow. A new prompt row supplies an id, and the completion
 * and then the parsed block status are written to that same id. The id is also returned in the
 * BlockReturn. Feedback and UpdateWithValidationResult later update rows of the same results
 * table, found by entity id or by prompt id, and log database failures instead of throwing them.
 */
using System;
using System.Threading.Tasks;
using valdetor.Api.Client.Models;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Api.Dto;
using valdetor.Engine.Blocks;
using valdetor.Engine.Chatbot.OpenAI;
using BlockReturn = valdetor.Api.Client.Models.BlockReturn;


namespace valdetor.Api.Client
{
	public class ChatBotClient
	{
		/// <summary>
		/// Copied into the static OpenAiHelper.OpenAPIKey before every completion call, so
		/// whichever client ran last has set the shared key.
		/// </summary>
		private readonly string _openAPIKey;
		private readonly string _model;

		/// <summary>
		/// Both values must be non-empty; a null or empty string throws at construction rather than
		/// on the first query.
		/// </summary>
		public ChatBotClient(string openAPIKey, string model)
		{
			ArgumentException.ThrowIfNullOrEmpty(openAPIKey);
			ArgumentException.ThrowIfNullOrEmpty(model);
			_openAPIKey = openAPIKey;
			_model = model;
		}

		public void Feedback(Guid entityId, bool userLike, string? notes = null)
		{
			valdetor.SuperLogging.Log.Debug($"ChatBootClient.Feedback started: entityId: '{entityId}', userLike: '{userLike}', notes: '{notes}'");

			// Any failure, including a database error, is only logged, so the caller cannot tell
			// whether the like was saved.
			try
			{
				FeedbackInternal(entityId, userLike, notes);
			}
			catch(Exception ex)
			{
				valdetor.SuperLogging.Log.Error($"ChatBootClient.Feedback. Exception message: '{ex.InnerException?.Message ?? ex.Message}'\n {ex}");	
			}

			valdetor.SuperLogging.Log.Debug($"ChatBootClient.Feedback completed");
		}
		
		/// <summary>
		/// Only an empty prompt throws; every later failure comes back as an Error BlockReturn
		/// carrying the full exception text.
		/// </summary>
		public  async Task<BlockReturn> ExecuteChatBotBlockQuery(BlockRequest blockRequest)
		{
			ArgumentException.ThrowIfNullOrEmpty(blockRequest.Prompt, nameof(blockRequest.Prompt));

			try
			{
				return await ExecuteChatBotBlockQueryInternal(blockRequest);
			}
			catch (Exception ex)
			{
				valdetor.SuperLogging.Log.Error(ex, $"exception happened for prompt '{blockRequest}'");
				return new BlockReturn()
				{
					Status = ChatBotReturnStatus.Error,
					ErrorMessage = ex.ToString()
				};
			}
		}
		
		public void UpdateWithValidationResult(int promptId, ValidationResultRequest request)
		{
			ArgumentNullException.ThrowIfNull(request);
			// These checks sit outside the try, so a null request or an empty ValidationResult
			// throws to the caller while database errors are only logged.
			ArgumentException.ThrowIfNullOrEmpty(request.ValidationResult, nameof(request.ValidationResult));

			valdetor.SuperLogging.Log.Debug($"ChatBootClient.UpdateWithValidationResult started for: '{request}");

			try
			{
				using (var database = new ValdetorDatabase(null))
				{
					database.ChatbotResults.UpdateWithValidationResult(promptId, request.ValidationResult,
						request.ValidationJson,
						request.ValidationChangelog, request.ErrorMessage );
				}
			}
			catch (Exception ex)
			{
				valdetor.SuperLogging.Log.Error($"ChatBootClient.UpdateWithValidationResult. Exception message: '{ex.InnerException?.Message ?? ex.Message}'\n {ex}");
			}

			valdetor.SuperLogging.Log.Debug($"ChatBootClient.UpdateWithValidationResult completed");
		}
		
		private  async Task<BlockReturn> ExecuteChatBotBlockQueryInternal(BlockRequest blockRequest)
		{
			var db = new ValdetorDatabase(null);
			// The prompt row is created before the external call so that its id exists to attach
			// the completion, the entity result and later feedback to.
			var currentPromptId = db.ChatbotResults.AddNewPrompt(blockRequest.Prompt,  blockRequest.UserId, blockRequest.TenantId, blockRequest.LicenseId, blockRequest.LicenseUserEmail, blockRequest.IsTrialLicense, blockRequest.ProductName);
		
			// Sets the shared static key just before creating the helper so the completion runs
			// with this client's key.
			OpenAiHelper.OpenAPIKey = _openAPIKey;
			var result = await new OpenAiHelper().GetCompletionAsync(blockRequest.Prompt, _model);
			valdetor.SuperLogging.Log.Debug($"{result}");
			
			// Runs before the null check below, so a null result throws here and is caught by
			// ExecuteChatBotBlockQuery as Error.
			db.ChatbotResults.UpdateWithCompletion(currentPromptId, result.Success, result.Content, result.GetCompletionId(), result.GetCompletionModel(), result.ErrorMessage);

			if (result == null || !result.Success)
				return new BlockReturn()
				{ Block = null, Status = ChatBotReturnStatus.ExternalApiError, ErrorMessage = result?.ErrorMessage, ChatPromptId = currentPromptId };
			
			var blockInJson = result.GetBestBlockResponse();
			valdetor.SuperLogging.Log.Debug($"RESULT:\n{blockInJson}");

			// A reply that yields no block is reported through retData.Status, which the next step
			// writes to the prompt row along with the block id when there is one.
			var retData = TryGetBlockFromJsonString(blockInJson, currentPromptId, result);
			
			// The status is stored upper-cased, for example Success becomes
			// "SUCCESS".
			db.ChatbotResults.UpdateWithEntityInfo(currentPromptId, blockInJson?.ToString(),retData.Status.ToString().ToUpper(), retData.Block?.BlockId, retData.ErrorMessage);
			
			return retData;
		}
		
		private void FeedbackInternal(Guid entityId, bool userLike, string? notes = null)
		{
			var db = new ValdetorDatabase(null);
			// Looks the prompt up by the id of the entity produced from it; when none is found the
			// error is logged and the update below still runs with a null prompt id.
			var prompt = db.ChatbotResults.FindPromptByEntityId(entityId);
			
			int? promptId = prompt?.Id;
			if ( !promptId.HasValue )
				valdetor.SuperLogging.Log.Error($"Couldn't find prompt for entity id: '{entityId}'");
			
			db.ChatbotResults.UpdateWithUserLikeInfo(promptId, userLike,notes);
		}

		/// <summary>
		/// Sorts a reply into three outcomes: no parsed block language gives EntityCouldntGenerate,
		/// a NotValid marker gives DontUnderstand, and otherwise the block built from the
		/// completion result decides between Success and EntityCouldntGenerate. blockLang serves
		/// only these checks and logging; the block itself comes from result.GetBlock().
		/// </summary>
		private BlockReturn TryGetBlockFromJsonString(ValdetorBlockLanguage blockLang, int? chatPromptId,  ValdetorCompletionResult result)
		{
			if (blockLang == null)
			{
				valdetor.SuperLogging.Log.Debug($"Invalid JSON string: '{blockLang}'");
				
				return new BlockReturn()
				{
					Block = null,
					ErrorMessage = "Couldn't create an operator",
					Status = ChatBotReturnStatus.EntityCouldntGenerate,
					ChatPromptId = chatPromptId
				};
			}

			if (IsSpecialCaseJson(blockLang))
			{
				valdetor.SuperLogging.Log.Debug($"NotAValidPrompt. JSON string: '{blockLang}'");
				
				return new BlockReturn()
				{
					Block = null,
					ErrorMessage = "NotAValidPrompt",
					Status = ChatBotReturnStatus.DontUnderstand,
					ChatPromptId = chatPromptId
				};
			}

			var block = result.GetBlock();

			if (block.Success)
			{
				valdetor.SuperLogging.Log.Debug($"Block success: {block.Block?.GetType()}\tsettings: {block.Block?.SaveOperatorSettingsToString()}");
				return new BlockReturn()
				{
					Block = block.Block,
					ErrorMessage = block.ErrorMessage,
					Status = ChatBotReturnStatus.Success,
					ChatPromptId = chatPromptId
				};
			}
			
			valdetor.SuperLogging.Log.Error($"Block error. Couldn't create a block from JSON string: '{blockLang}'. Error: '{block.ErrorMessage}'" );
			// A failed build still returns whatever block GetBlock produced, together with its
			// error message.
			return new BlockReturn()
			{
				Block = block.Block,
				ErrorMessage = block.ErrorMessage,
				Status = ChatBotReturnStatus.EntityCouldntGenerate,
				ChatPromptId = chatPromptId
			};
		}
		
		/// <summary>
		/// True when BlockTypeName or OperatorName equals NotValid exactly; the comparison is
		/// ordinal and case-sensitive, so notvalid does not match.
		/// </summary>
		private bool IsSpecialCaseJson(ValdetorBlockLanguage blockLang)
		{
			if ((blockLang.BlockTypeName == "NotValid") ||
				(blockLang.OperatorName == "NotValid"))
				return true;
			
			return false;
		}
	}
}
