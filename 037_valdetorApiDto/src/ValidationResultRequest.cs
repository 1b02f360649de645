namespace valdetor.Api.Dto
{
	/// <summary>
	/// Request object for posting a model log validation result
	/// </summary>
	public record ValidationResultRequest(string ValidationResult, string ValidationJson = null, string ValidationChangelog = null, string ErrorMessage = null);
}
