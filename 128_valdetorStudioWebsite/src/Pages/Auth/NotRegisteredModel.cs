using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using Serilog;

namespace valdetor.Studio.Website.Pages.Auth
{
	/// <summary>
	/// Not Registered page for users who have valid OAuth authentication
	/// but do not exist in the valdetor Studio database
	/// </summary>
	[AllowAnonymous]
	public class NotRegisteredModel : PageModel
	{
		private readonly ILogger<NotRegisteredModel> _logger;

		public NotRegisteredModel(ILogger<NotRegisteredModel> logger)
		{
			_logger = logger;
		}

		public void OnGet()
		{
			// Missing keys give empty strings, never null.
			var email = Request.Query["email"].ToString();
			var name = Request.Query["name"].ToString();

			_logger.LogInformation("***** NOT REGISTERED PAGE ACCESSED *****");
			_logger.LogInformation("***** NOT REGISTERED USER EMAIL: " + email + " *****");
			_logger.LogInformation("***** NOT REGISTERED USER NAME: " + name + " *****");

			// Store in session
			if (!string.IsNullOrEmpty(email))
			{
				// Both keys are written together, and only when an e-mail is present. A visit
				// without one leaves earlier session values unchanged.
				HttpContext.Session.SetString("LastNotRegisteredUser", email);
				// ToString formats with the current culture, so code reading this value must parse
				// it with the same culture.
				HttpContext.Session.SetString("LastNotRegisteredTime", DateTime.UtcNow.ToString());
			}
		}
	}
}
