using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Llm.Models;
using valdetor.Studio.CoPilot.Services;

namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// One call to the tenant's LLM (as the wizard makes it) that expects a JSON object back.
	/// Returns the object's text, or null when no LLM is set up or the reply holds no object.
	/// </summary>
	internal static class ColumnAnalysisLlm
	{
		public static async Task<string> AskForJsonAsync(Guid tenantId, string systemPrompt, string userPrompt, ILogger logger, CancellationToken cancellationToken)
		{
			var connectionString = ValdetorDatabase.StaticConnectionString;
			if (string.IsNullOrEmpty(connectionString))
			{
				logger.LogWarning("Database connection string not available for the LLM");
				return null;
			}

			var serviceResult = await LlmServiceHelper.CreateServiceAsync(connectionString, tenantId);
			if (!serviceResult.Success || serviceResult.Service == null)
			{
				logger.LogWarning("LLM not available: {Error}", serviceResult.ErrorMessage);
				return null;
			}

			var response = await serviceResult.Service.SendAsync(new LLMRequest
			{
				ModelId = serviceResult.DefaultModelId,
				Messages = new List<LLMMessage>
				{
					new LLMMessage { Role = LLMMessageRole.System, Content = systemPrompt },
					new LLMMessage { Role = LLMMessageRole.User, Content = userPrompt }
				},
				Options = new LLMOptions { Temperature = 0.1f, MaxTokens = 500 }
			}, cancellationToken);

			var text = response.Content ?? string.Empty;
			var start = text.IndexOf('{');
			var end = text.LastIndexOf('}');
			if (start < 0 || end <= start)
			{
				logger.LogWarning("LLM reply holds no JSON object");
				return null;
			}
			return text.Substring(start, end - start + 1);
		}
	}
}
