using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Email;
using valdetor.Email.Models;
using valdetor.Studio.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Service for desktop-specific user management operations
	/// </summary>
	public class DesktopUserService
	{
		private readonly ValdetorDbService _dbService;
		private readonly ILogger<DesktopUserService> _logger;

		public DesktopUserService(ILogger<DesktopUserService> logger, ValdetorDbService dbService)
		{
			_logger = logger;
			_dbService = dbService;
		}

		/// <summary>
		/// Checks if an email address is the default desktop user email
		/// </summary>
		/// <param name="email">The email address to check</param>
		/// <returns>True if the email is the default desktop user email</returns>
		public static bool IsDefaultEmail(string email)
		{
			return string.Equals(email, valdetor.DatabaseRepository.DesktopSeedIdentity.UserEmail, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Updates the email address for the desktop user
		/// </summary>
		/// <param name="userId">The user ID</param>
		/// <param name="newEmail">The new email address</param>
		/// <returns>Tuple with success status and error message if failed</returns>
		public Task<(bool Success, string ErrorMessage)> UpdateDesktopUserEmailAsync(Guid userId, string newEmail)
		{
			// Failures come back as a false result with a message rather than as exceptions. The
			// task is already completed because the work runs synchronously.
			try
			{
				if (string.IsNullOrWhiteSpace(newEmail))
					return Task.FromResult((false, "Email address cannot be empty"));

				// The empty check above is repeated inside IsValidEmailFormat, so validation still
				// holds if this guard is removed.
				if (!IsValidEmailFormat(newEmail))
					return Task.FromResult((false, "Invalid email format"));

				// Update email address
				_dbService.Database.Users.UpdateUserEmail(userId, newEmail.Trim());
				// The log records the untrimmed input, so it can differ from the stored value by
				// surrounding whitespace.
				_logger.LogInformation("Updated email for user {UserId} to {Email}", userId, newEmail);

				return Task.FromResult((true, (string)null));
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error updating email for user {UserId}", userId);
				return Task.FromResult((false, $"Error updating email: {ex.Message}"));
			}
		}

		/// <summary>
		/// Gets the current user information
		/// </summary>
		/// <param name="userId">The user ID</param>
		/// <returns>User entity or null if not found</returns>
		public TblUser GetUser(Guid userId)
		{
			try
			{
				return _dbService.Database.Users.GetUserById(userId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting user {UserId}", userId);
				// A lookup failure and a missing user both return null, so callers cannot tell
				// them apart.
				return null;
			}
		}

		/// <summary>
		/// Sends a test email to verify email configuration
		/// </summary>
		/// <param name="email">The email address to send to</param>
		/// <param name="tenantId">The tenant ID for email configuration lookup</param>
		/// <returns>Tuple with success status and error message if failed</returns>
		public async Task<(bool Success, string ErrorMessage)> SendTestEmailAsync(string email, Guid tenantId)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(email))
					return (false, "Email address cannot be empty");

				// The tenant id selects the sending configuration. Only the single address given
				// is sent to, with no second recipient list.
				var result = await ValdetorEmailHelper.SendEmail(
					"Test Email from valdetor Studio Desktop",
					"This is a test email from valdetor Studio Desktop. If you received this message, your email configuration is working correctly.",
					new[] { email },
					null,
					tenantId,
					EmailType.Transactional
				);

				if (result.Success)
				{
					_logger.LogInformation("Test email sent successfully to {Email}", email);
					return (true, null);
				}

				_logger.LogWarning("Failed to send test email to {Email}: {Error}", email, result.ErrorMessage);
				// When the helper reports failure without a message, a generic text is returned,
				// so the message is never null on failure.
				return (false, result.ErrorMessage ?? "Failed to send test email");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error sending test email to {Email}", email);
				return (false, $"Error sending test email: {ex.Message}");
			}
		}

		/// <summary>
		/// Validates email format (basic validation)
		/// </summary>
		/// <param name="email">Email address to validate</param>
		/// <returns>True if email format is valid</returns>
		private static bool IsValidEmailFormat(string email)
		{
			if (string.IsNullOrWhiteSpace(email))
				return false;

			// Basic email validation - contains @ and at least one . after @
			var atIndex = email.IndexOf('@');
			// Zero means the address starts with '@' and has an empty local part. Minus one means
			// there is no '@' at all. Both are rejected.
			if (atIndex <= 0)
				return false;

			var domain = email.Substring(atIndex + 1);
			if (string.IsNullOrWhiteSpace(domain) || !domain.Contains('.'))
				return false;

			// Must not contain spaces
			if (email.Contains(' '))
				return false;

			return true;
		}
	}
}
