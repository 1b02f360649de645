using System.Threading.Tasks;
using valdetor.Studio.EmailSender.Helpers;

namespace valdetor.Email
{
	/// <summary>
	/// Builds an e-mail body from a stored HTML template ("valdetor_{name}_Template.html" in the
	/// e-mail templates folder) with the model's properties filled into its {{Property}}
	/// placeholders.
	/// </summary>
	public static class CreateHtmlFromClass
	{
		public static Task<string?> CreateHtmlEmailFromTemplate(string templateName, object model) =>
			Task.FromResult(EmailTemplateHelper.GetContentFromTemplate(model, templateName));
	}
}
