/*
 * Records each chatbot exchange as one row that is created with the prompt and then filled in by
 * later steps: the completion, the extracted entity, the validation outcome and the user's rating.
 * AddNewPrompt returns the row's Id. Every update method looks the row up by that id with Find,
 * overwrites its own group of columns, and saves. Three of the update methods throw when the id
 * matches no row, while UpdateWithValidationResult returns quietly.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using valdetor.DatabaseRepository.Models;

	public class ChatbotResultRepository
	{
		protected readonly ValdetorContext Context;

		public ChatbotResultRepository(ValdetorContext context)
		{
			Context = context;
		}

		public int? AddNewPrompt(string prompt, Guid? userId, Guid? tenantId,
		                         string licenseId = null, string licenseUserEmail = null,
		                         bool? isTrialLicense = null, string requestType = null)
		{
			// LicenseType maps null to null, true to "Trial" and false to "Full"; PromptSent is
			// stamped in UTC here.
			var chatPromptResult = new TblChatbotResult()
								   {
									   Prompt = prompt,
									   PromptSent = DateTime.UtcNow,
									   PromptUserId = userId,
									   TenantId = tenantId,
									   LicenseId = licenseId,
									   LicenseUserEmail = licenseUserEmail,
									   LicenseType = isTrialLicense.HasValue ? (isTrialLicense == true ? "Trial" : "Full") : null,
									   RequestType = requestType
					};

			Context.TblChatbotResults.Add(chatPromptResult);

			// Save changes
			Context.SaveChanges();

			// Read after SaveChanges, so the saved row's Id is returned; the update methods expect
			// this key.
			return chatPromptResult.Id;
		}

		/// <summary>
		/// Find a chat prompt by its EntityID.
		/// </summary>
		public TblChatbotResult FindPromptByEntityId(Guid entityId)
		{
			// Returns null when no row has that EntityId; if several rows match, the first one is
			// taken.
			return Context.TblChatbotResults.FirstOrDefault(x => x.EntityId == entityId);
		}

		public void UpdateWithCompletion(int? promptId, bool success, string content, string completionId,
		                                 string completionModel, string errorMessage = null)
		{
			// Find checks rows already tracked by this context before querying the database.
			var prompt = Context.TblChatbotResults.Find(promptId);
			if (prompt == null)
				throw new Exception($"Prompt result couldn't be found id: {promptId}");

			// The completion, model and error fields are overwritten on every call, so a
			// successful call with no errorMessage clears an earlier error.
			prompt.CompletionResult = success ? "SUCCESS" : "FAILURE";
			prompt.Completion = content;
			prompt.CompletionId = completionId;
			prompt.ModelName = completionModel;
			prompt.CompletionReceived = DateTime.UtcNow;
			prompt.ErrorMessage = errorMessage;

			Context.TblChatbotResults.Update(prompt);
			// Save changes
			Context.SaveChanges();
		}

		public void UpdateWithEntityInfo(int? promptId, string jsonString, string entityResult,
		                                 Guid? entityId = null, string errorMessage = null)
		{
			var prompt = Context.TblChatbotResults.Find(promptId);
			if (prompt == null)
				throw new Exception($"Prompt result couldn't be found id: {promptId}");

			prompt.EntityResult = entityResult;
			prompt.EntityJson = jsonString;
			prompt.EntityId = entityId;
			// Overwrites ErrorMessage outright, unlike UpdateWithValidationResult, which keeps an
			// existing one.
			prompt.ErrorMessage = errorMessage;

			Context.TblChatbotResults.Update(prompt);
			// Save changes
			Context.SaveChanges();
		}

		public void UpdateWithUserLikeInfo(int? promptId, bool userLike, string UserFeedback = null)
		{
			var prompt = Context.TblChatbotResults.Find(promptId);
			if (prompt == null)
				throw new Exception($"Prompt result couldn't be found id: {promptId}");

			prompt.UserLike = userLike;
			// Omitting feedback sets the stored feedback to null rather than keeping the old text.
			prompt.UserFeedback = UserFeedback;

			Context.TblChatbotResults.Update(prompt);
			// Save changes
			Context.SaveChanges();
		}

		/// <summary>
		/// Records the outcome of validation on a chat prompt row.
		/// A pre-existing errorMessage is kept; errorMessage is only stored when none is set yet.
		/// Silently no-ops when the prompt is not found or the result is empty.
		/// </summary>
		public void UpdateWithValidationResult(int promptId, string validationResult,
		                                        string validationJson = null, string validationChangelog = null,
		                                        string errorMessage = null)
		{
			var prompt = Context.TblChatbotResults.Find(promptId);
			// A blank or whitespace validationResult skips the whole update, so validationJson and
			// validationChangelog are not stored either.
			if (prompt == null || string.IsNullOrWhiteSpace(validationResult))
				return;

			prompt.ValidationResult = validationResult;
			prompt.ValidationJson = validationJson;
			prompt.ValidationChangelog = validationChangelog;
			// Only fills ErrorMessage when it is null, e.g. an existing "timeout" stays and a
			// passed "invalid" is dropped.
			prompt.ErrorMessage ??= errorMessage;

			Context.TblChatbotResults.Update(prompt);
			Context.SaveChanges();
		}

		public TblChatbotResult GetChatPromptById(int? promptId)
		{
			// Returns null when no row matches.
			return Context.TblChatbotResults.Find(promptId);
		}

		public List<TblChatbotResult> GetChatPromptsByTenantId(Guid tenantId)
		{
			// Unordered; every row for the tenant is loaded into memory.
			return Context.TblChatbotResults.Where(x => x.TenantId == tenantId).ToList();
		}

		public List<TblChatbotResult> GetChatPromptsByUserId(Guid userId)
		{
			return Context.TblChatbotResults.Where(x => x.PromptUserId == userId).ToList();
		}
	}
}
