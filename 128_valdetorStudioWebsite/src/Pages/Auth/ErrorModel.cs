/*
 * Serves an anonymous page that reads the error and error_description query values on GET and
 * writes them to the warning log, exposing nothing to the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Website.Pages.Auth
{
	/// <summary>
	/// Error page for authentication failures
	/// </summary>
	[AllowAnonymous]
	public class ErrorModel : PageModel
	{
		private readonly ILogger<ErrorModel> _logger;

		public ErrorModel(ILogger<ErrorModel> logger)
		{
			_logger = logger;
		}

		public void OnGet()
		{
			// A missing query key gives an empty string here, so the log lines below still appear,
			// with blank values.
			var error = Request.Query["error"].ToString();
			var errorDescription = Request.Query["error_description"].ToString();

			_logger.LogWarning("***** AUTH ERROR PAGE ACCESSED *****");
			_logger.LogWarning("***** ERROR: " + error + " *****");
			_logger.LogWarning("***** DESCRIPTION: " + errorDescription + " *****");
		}
	}
}
