using System.Net;
using System.Net.Http;
using Azure.Identity;
using valdetor.Engine.Email.Models;
using valdetor.SuperLogging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ODataError = Microsoft.Graph.Models.ODataErrors.ODataError;

namespace valdetor.Email.Graph;

/// <summary>
/// Email service implementation using Microsoft Graph API.
/// Requires Azure AD application credentials with Mail.Send permission.
/// </summary>
public class GraphEmailService
{
	/// <summary>
	/// Initializes a new instance of the GraphEmailService.
	/// </summary>
	/// <param name="options">Microsoft Graph configuration settings.</param>
	/// <exception cref="ArgumentException">Thrown when configuration is invalid.</exception>
	public GraphEmailService(GraphEmailOptions options)
	{
		// Assigned before validation, but if the check fails the constructor throws and the
		// instance is never returned.
		_options = options;

		// A null options object throws NullReferenceException here rather than ArgumentException.
		if (!options.IsValid())
		{
			var validationError = options.GetValidationError();
			Log.Error($"GraphEmailService: Invalid configuration - {validationError}");
			throw new ArgumentException(validationError);
		}

		// Client credentials flow: the app acts as itself, so the mailbox used for sending is
		// chosen per request, not by this credential.
		var credential = new ClientSecretCredential(
			options.TenantId,
			options.ClientId,
			options.ClientSecret);

		// One client per service instance; tokens are fetched lazily on the first request, so bad
		// credentials surface only when sending.
		_graphClient = new GraphServiceClient(credential);

		Log.Information($"GraphEmailService initialized - From: {options.FromEmail}");
	}

	/// <summary>
	/// Sends an email with HTML content to one or more recipients using Microsoft Graph API.
	/// </summary>
	/// <param name="htmlContent">The HTML content of the email.</param>
	/// <param name="subject">The subject of the email.</param>
	/// <param name="toEmails">Collection of recipient email addresses.</param>
	/// <param name="toName">Optional display name for the recipients (not used).</param>
	/// <returns>Task containing the email service response.</returns>
	public async Task<EmailServiceResponse> SendEmailFromHTML(
		string htmlContent,
		string subject,
		IEnumerable<string> toEmails,
		string toName = null)
	{
		// Whitespace-only HTML passes this check; only null or empty bodies are rejected.
		if (string.IsNullOrEmpty(htmlContent))
		{
			return new EmailServiceResponse(HttpStatusCode.BadRequest, null, null);
		}

		// Blank entries are dropped silently rather than failing the whole send; a null toEmails
		// collection throws here.
		var validEmails = toEmails.Where(email => !string.IsNullOrWhiteSpace(email)).ToList();
		if (!validEmails.Any())
		{
			return new EmailServiceResponse(HttpStatusCode.BadRequest, null, null);
		}

		return await SendEmailInternalAsync(subject, htmlContent, null, validEmails, null);
	}

	/// <summary>
	/// Sends an email with HTML content and attachments to one or more recipients using Microsoft Graph API.
	/// </summary>
	/// <param name="htmlContent">The HTML content of the email.</param>
	/// <param name="subject">The subject of the email.</param>
	/// <param name="attachments">Collection of email attachments.</param>
	/// <param name="toEmails">Collection of recipient email addresses.</param>
	/// <returns>Task containing the email service response.</returns>
	public async Task<EmailServiceResponse> SendEmailFromHTMLAttachments(
		string htmlContent,
		string subject,
		List<EmailAttachment> attachments,
		IEnumerable<string> toEmails)
	{
		if (string.IsNullOrEmpty(htmlContent))
		{
			return new EmailServiceResponse(HttpStatusCode.BadRequest, null, null);
		}

		var validEmails = toEmails.Where(email => !string.IsNullOrWhiteSpace(email)).ToList();
		if (!validEmails.Any())
		{
			return new EmailServiceResponse(HttpStatusCode.BadRequest, null, null);
		}

		// The attachments list is passed as given; null or empty lists are treated as no
		// attachments downstream.
		return await SendEmailInternalAsync(subject, htmlContent, null, validEmails, attachments);
	}

	/// <summary>
	/// Sends a plain text email to a recipient using Microsoft Graph API.
	/// </summary>
	/// <param name="plainText">The plain text content of the email.</param>
	/// <param name="subject">The subject of the email.</param>
	/// <param name="toEmail">Recipient email address.</param>
	/// <param name="toName">Optional display name for the recipient (not used).</param>
	/// <returns>Task containing the email service response.</returns>
	public async Task<EmailServiceResponse> SendEmailFromPlainText(
		string plainText,
		string subject,
		string toEmail,
		string toName = null)
	{
		// Only one recipient is accepted here, and whitespace-only addresses are not filtered as
		// in the HTML methods.
		if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(toEmail))
		{
			return new EmailServiceResponse(HttpStatusCode.BadRequest, null, null);
		}

		return await SendEmailInternalAsync(subject, null, plainText, new List<string> { toEmail }, null);
	}

	/// <summary>
	/// Internal method to send email via Microsoft Graph API.
	/// </summary>
	private async Task<EmailServiceResponse> SendEmailInternalAsync(
		string subject,
		string? htmlContent,
		string? plainTextContent,
		List<string> toEmails,
		List<EmailAttachment> attachments)
	{
		try
		{
			// Recipient addresses and the subject are written to the log on every send.
			Log.Information($"GraphEmailService: Sending email to {string.Join(", ", toEmails)} - Subject: {subject}");

			// HTML takes priority: if htmlContent is non-null the body is HTML and
			// plainTextContent is ignored.
			var message = new Message
			{
				Subject = subject,
				Body = new ItemBody
				{
					ContentType = htmlContent != null ? BodyType.Html : BodyType.Text,
					Content = htmlContent ?? plainTextContent
				},
				From = new Recipient
				{
					EmailAddress = new EmailAddress
					{
						Address = _options.FromEmail,
						Name = _options.FromDisplayName
					}
				},
				ToRecipients = toEmails.Select(email => new Recipient
				{
					EmailAddress = new EmailAddress { Address = email }
				}).ToList()
			};

			// Add attachments if present
			if (attachments != null && attachments.Any())
			{
				message.Attachments = new List<Microsoft.Graph.Models.Attachment>();

				foreach (var attachment in attachments)
				{
					// Entries with no data or no filename are skipped without error, so the
					// message may carry fewer attachments than requested.
					if (attachment.Data != null && !string.IsNullOrEmpty(attachment.Filename))
					{
						message.Attachments.Add(new FileAttachment
						{
							Name = attachment.Filename,
							ContentBytes = attachment.Data,
							ContentType = GetContentType(attachment.Filename)
						});
					}
				}
			}

			// SaveToSentItems is false, so no copy of the message is kept in the sender's Sent
			// Items folder.
			var sendMailRequestBody = new Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody
			{
				Message = message,
				SaveToSentItems = false
			};

			// The request goes to the FromEmail mailbox, so the app registration needs Mail.Send
			// rights over that mailbox.
			await _graphClient.Users[_options.FromEmail].SendMail.PostAsync(sendMailRequestBody);

			Log.Information($"GraphEmailService: Email sent successfully to {string.Join(", ", toEmails)}");

			return new EmailServiceResponse(HttpStatusCode.OK, null, null);
		}
		catch (ODataError odataError)
		{
			// Prefers the service's own error text and falls back to the exception message when
			// the error payload is missing.
			var errorMessage = odataError.Error?.Message ?? odataError.Message;
			Log.Error(odataError, $"GraphEmailService: Graph API error - {errorMessage}");

			// The status returned is the one the service reported; 0 means no status was captured
			// and is mapped to 500.
			return new EmailServiceResponse(
				odataError.ResponseStatusCode != 0
					? (HttpStatusCode)odataError.ResponseStatusCode
					: HttpStatusCode.InternalServerError,
				null,
				null);
		}
		catch (AuthenticationFailedException authEx)
		{
			// Token acquisition failures are reported as 401 so callers can tell configuration
			// problems from send failures.
			Log.Error(authEx, $"GraphEmailService: Authentication failed - check TenantId, ClientId, and ClientSecret");
			return new EmailServiceResponse(HttpStatusCode.Unauthorized, null, null);
		}
		catch (Exception ex)
		{
			// Any other failure, including network errors, becomes a 500 response instead of
			// propagating to the caller.
			Log.Error(ex, $"GraphEmailService: Unexpected error sending email - {ex.Message}");
			return new EmailServiceResponse(HttpStatusCode.InternalServerError, null, null);
		}
	}

	/// <summary>
	/// Gets the MIME content type based on file extension.
	/// </summary>
	private static string GetContentType(string filename)
	{
		// Lower-casing makes the match case-insensitive, e.g. "Report.PDF" gives ".pdf" and
		// application/pdf; a name with no extension yields "" and falls to octet-stream.
		var extension = Path.GetExtension(filename).ToLowerInvariant();
		return extension switch
		{
			".pdf" => "application/pdf",
			".csv" => "text/csv",
			".txt" => "text/plain",
			".html" => "text/html",
			".htm" => "text/html",
			".xml" => "application/xml",
			".json" => "application/json",
			".zip" => "application/zip",
			".png" => "image/png",
			".jpg" => "image/jpeg",
			".jpeg" => "image/jpeg",
			".gif" => "image/gif",
			".doc" => "application/msword",
			".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			".xls" => "application/vnd.ms-excel",
			".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			_ => "application/octet-stream"
		};
	}

	/// <summary>
	/// Configuration options for Graph email service.
	/// </summary>
	private readonly GraphEmailOptions _options;

	/// <summary>
	/// Microsoft Graph client instance.
	/// </summary>
	private readonly GraphServiceClient _graphClient;
}
