/*
 * Chooses how a message leaves the system and then sends it. GetEmailServiceType resolves the mode
 * from a server-wide disable flag, the tenant's Email and GraphEmail settings, and then the server
 * Graph and SMTP settings. SendEmail validates the input and hands the message to the SMTP
 * (MailKit), Microsoft Graph or valdetor API sender. Each sender checks its own settings first and
 * reports missing values as an EmailResponse with Success false. Exceptions raised while sending
 * are caught and mapped to messages, with IsUserConfigurationError set where changing the settings
 * can cure the failure. No state is kept between calls; settings are read through a new
 * ServerSettingsHelper on each call that needs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Azure.Identity;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using valdetor.Authorization;
using valdetor.Api.Dto;
using valdetor.Api.Client;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Email;
using valdetor.Engine.Email.Models;
using valdetor.Email.Graph;
using valdetor.Email.Models;
using valdetor.Studio.Helpers;
using valdetor.SuperLogging;

namespace valdetor.Email
{
    public static class ValdetorEmailHelper
    {
        /// <summary>
        /// Determines if emails are disabled based on the current tenant configuration
        /// </summary>
        /// <returns>True if emails should be disabled, false otherwise</returns>
        public static async Task<bool> IsEmailServiceDisabled(Guid? tenantId)
        {
            // Only OFF counts as disabled; a tenant with no mail settings still resolves to
            // valdetorEmail and is treated as enabled.
            return (await GetEmailServiceType(tenantId)) == EmailServiceType.OFF;
        }

        /// <summary>
        /// Gets the email service type based on the current tenant configuration
        /// </summary>
        /// <returns>The configured email service type</returns>
        public static async Task<EmailServiceType> GetEmailServiceType(Guid? tenantId)
        {
            // A fresh helper is built on every call, so a settings change is seen by the next
            // resolution without any cache to clear.
            ServerSettingsHelper serverSettingsHelper = new ServerSettingsHelper();
            // The server-wide switch is checked before anything else, so when it is set no tenant
            // setting is read at all and the result is OFF for every tenant.
            if (serverSettingsHelper.IsServerEmailsDisabled())
            {
                return EmailServiceType.OFF;
            }

            // Check for tenant-specific email configuration
            if (tenantId.HasValue)
            {
                // Resolution order: server disable, tenant "Email" setting, server Graph settings,
                // server SMTP settings, then valdetorEmail.
                var emailTypeSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId.Value, "Email");
                // A missing or blank tenant "Email" value skips the tenant branch entirely and
                // falls through to the server-level Graph and SMTP checks below.
                if (emailTypeSetting != null && !string.IsNullOrWhiteSpace(emailTypeSetting.SettingValue))
                {
                    // First try to parse as enum
                    if (int.TryParse(emailTypeSetting.SettingValue, out int emailTypeValue) &&
                        Enum.IsDefined(typeof(EmailServiceType), emailTypeValue))
                    {
                        // Only the defined values 0, 1, 2 and 99 return here: "2" gives
                        // Microsoft365 and "99" gives OFF. "5" parses but is not defined, so it
                        // continues to the string checks.
                        return (EmailServiceType)emailTypeValue;
                    }

                    // Handle legacy string values
                    if (emailTypeSetting.SettingValue == "valdetorEmail")
                    {
                        // This comparison is case-sensitive, so "ValdetorEmail" does not match here
                        // and falls through to the GraphEmail or SMTP checks.
                        return EmailServiceType.valdetorEmail;
                    }

                    // If it's a GraphEmail setting, it's Microsoft365
                    var graphEmailSetting = await TenantSettingsHelper.GetTenantSettingAsync(tenantId.Value, "GraphEmail");
                    // For example, Email = "SMTP" with a non-blank GraphEmail setting resolves to
                    // Microsoft365; the same Email value with no GraphEmail setting reaches the
                    // SMTP return below.
                    if (graphEmailSetting != null && !string.IsNullOrWhiteSpace(graphEmailSetting.SettingValue))
                    {
                        return EmailServiceType.Microsoft365;
                    }

                    // Fallback for any other non-empty value - assume SMTP
                    return EmailServiceType.SMTP;
                }
            }

            // Fall back to server-level configuration
            if (serverSettingsHelper.GetServerGraphEmailSettings() != null)
            {
                // Server Graph settings take precedence, so a server that has both Graph and SMTP
                // settings resolves to Microsoft365.
                return EmailServiceType.Microsoft365;
            }

            // This is reached only when the tenant has no usable Email value, or when tenantId is
            // null.
            if (serverSettingsHelper.GetServerSMTPEmailSettings() != null)
            {
                return EmailServiceType.SMTP;
            }

            // Default fallback
            return EmailServiceType.valdetorEmail;
        }

        /// <summary>
        /// Sends an email using the configured email service for the current tenant
        /// </summary>
        /// <param name="subject">Email subject</param>
        /// <param name="content">Email HTML content</param>
        /// <param name="emails">List of recipient email addresses</param>
        /// <param name="attachments">Optional email attachments</param>
        /// <returns>Email response indicating success or failure</returns>
        public static async Task<IEmailResponse> SendEmail(string subject, string content, IEnumerable<string> emails, IEnumerable<Models.EmailAttachment> attachments = null, Guid? tenantId = null, EmailType emailType = EmailType.General)
        {
            // The mode is resolved before the arguments are validated. A General message while OFF
            // therefore gets the disabled message even if its subject or recipients are invalid.
            var emailServiceType = await GetEmailServiceType(tenantId);

            // Check if emails are disabled, but allow transactional emails to proceed (they use valdetorEmail client)
            if (emailServiceType == EmailServiceType.OFF && emailType == EmailType.General)
            {
                // Transactional mail passes this check; with OFF it reaches the switch default and
                // goes through the valdetorEmail client, not the tenant's own server.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Email service is disabled."
                };
            }

            // Validate input parameters
            if (string.IsNullOrWhiteSpace(subject))
            {
                // The checks run in a fixed order (subject, content, null list, empty list), and
                // the first failure is the only message returned.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "A valid email subject is required."
                };
            }

            // Content is sent as the HTML body by every sender, so whitespace-only HTML is
            // rejected here like an empty string.
            if (string.IsNullOrWhiteSpace(content))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Email content is empty."
                };
            }

            // The null check must come before Any(), which would throw on a null sequence.
            if (emails == null)
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "List of email addresses is null."
                };
            }

            // The recipient sequence is enumerated again by the log line and by the chosen sender,
            // so it must yield the same addresses on each pass.
            if (!emails.Any())
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "List of email addresses is empty."
                };
            }

            // Only the SMTP and Graph branches use this helper to load per-tenant settings; the
            // valdetorEmail sender builds its own.
            var serverSettingsHelper = new ServerSettingsHelper();

            // Add detailed logging
            Log.Information($"SendEmail: Using {emailServiceType} for tenant {tenantId}, subject: {subject}, recipients: {string.Join(", ", emails)}");

            // Anything other than SMTP or Microsoft365 goes to the valdetorEmail client, including
            // OFF for Transactional mail.
            switch (emailServiceType)
            {
                case EmailServiceType.SMTP:
                    // The mode can come from the tenant's Email value alone, so settings may still
                    // be absent here. A null result is reported as an error rather than attempting
                    // a send.
                    var smtpSettings = await serverSettingsHelper.GetSMTPEmailSettings(tenantId);
                    if (smtpSettings == null)
                    {
                        return new EmailResponse
                        {
                            Success = false,
                            ErrorMessage = "SMTP is configured but no SMTP settings found."
                        };
                    }

                    // The SMTP sender's own checks (address, port, username, password) run next
                    // and may still reject these settings.
                    return await SendEmailUsingSMTPClient(smtpSettings, subject, content, emails, attachments);

                case EmailServiceType.Microsoft365:
                    // As with SMTP, a Microsoft365 mode does not guarantee that Graph settings can
                    // be loaded for this tenant.
                    var graphSettings = await serverSettingsHelper.GetGraphEmailSettings(tenantId);
                    if (graphSettings == null)
                    {
                        return new EmailResponse
                        {
                            Success = false,
                            ErrorMessage = "Microsoft 365 is configured but no Graph settings found."
                        };
                    }

                    // The Graph sender checks the tenant ID, client ID, client secret and
                    // from-address before it contacts Graph.
                    return await SendEmailUsingGraphClient(graphSettings, subject, content, emails, attachments);

                case EmailServiceType.valdetorEmail:
                default:
                    // The valdetor sender receives the tenantId rather than settings, because it
                    // looks up the tenant's API credentials itself.
                    return await SendEmailUsingValdetorEmailClient(tenantId, subject, content, emails, attachments);
            }
        }

        /// <summary>
        /// Sends an email using SMTP client
        /// </summary>
        /// <param name="smtpSettings">SMTP server settings</param>
        /// <param name="subject">Email subject</param>
        /// <param name="content">Email content (HTML)</param>
        /// <param name="toEmails">Recipient email addresses</param>
        /// <param name="attachments">Optional email attachments</param>
        /// <returns>Email response indicating success or failure</returns>
        public static async Task<IEmailResponse> SendEmailUsingSMTPClient(SMTPServerSettings smtpSettings, string subject, string content, IEnumerable<string> toEmails, IEnumerable<Models.EmailAttachment> attachments = null)
        {
            // Validate settings
            if (string.IsNullOrWhiteSpace(smtpSettings.ServerAddress))
            {
                // These checks run outside the try block, so smtpSettings must be non-null;
                // SendEmail guarantees this before calling.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "SMTP Server Address is required."
                };
            }

            // The port must lie between 1 and 65535: 587 passes, while 0 or 65536 is rejected
            // before any connection is tried.
            if (smtpSettings.Port <= 0 || smtpSettings.Port > 65535)
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Invalid port number. Please use a value between 1 and 65535."
                };
            }

            // Username is required even when authentication is disabled, because it is the
            // fallback From address.
            if (string.IsNullOrWhiteSpace(smtpSettings.Username))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Username/From Email is required."
                };
            }

            // With DisableAuthentication set, an empty password is accepted and no AUTH step is
            // performed later.
            if (!smtpSettings.DisableAuthentication && string.IsNullOrWhiteSpace(smtpSettings.Password))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Password is required when authentication is enabled."
                };
            }

            try
            {
                // Until the MessageSent handler replaces this object, Success is false and
                // ErrorMessage is null; that is what the method returns if the event does not
                // fire.
                EmailResponse emailResponse = new EmailResponse();
                var email = new MimeMessage();

                // Determine the "From" address and display name
                var fromAddress = !string.IsNullOrWhiteSpace(smtpSettings.FromAddress)
                    ? smtpSettings.FromAddress
                    : smtpSettings.Username;

                var fromDisplayName = !string.IsNullOrWhiteSpace(smtpSettings.FromDisplayName)
                    ? smtpSettings.FromDisplayName
                    : null;

                email.From.Add(new MailboxAddress(fromDisplayName, fromAddress));
                // MailboxAddress.Parse throws on an address it cannot read. That happens inside
                // the try, so the generic catch turns it into "Email sending failed: ..." without
                // setting the configuration flag.
                email.To.AddRange(toEmails.Select(e => MailboxAddress.Parse(e)));
                email.Subject = subject;

                BodyBuilder bodyBuilder = new BodyBuilder
                {
                    HtmlBody = content
                };

                if (attachments != null)
                {
                    foreach (var attachment in attachments)
                    {
                        // MimeKit derives each attachment's MIME type from the file name
                        // extension, so Filename should carry the right extension.
                        bodyBuilder.Attachments.Add(attachment.Filename, attachment.Data);
                    }
                }

                // ToMessageBody builds the MIME tree at this point, so every attachment has to be
                // added before this call.
                email.Body = bodyBuilder.ToMessageBody();

                // Send the email
                using (var smtp = new SmtpClient())
                {
                    // MessageSent is raised once the server accepts the message. It swaps in a new
                    // response with Success true, which the method returns after disconnecting.
                    smtp.MessageSent += (sender, e) => emailResponse = new EmailResponse
                    {
                        Success = true
                    };

                    // Select secure socket options based on encryption type
                    switch (smtpSettings.EncryptionType)
                    {
                        // None keeps the connection in plain text, with no TLS at all.
                        case SMTPEncryptionType.None:
                            await smtp.ConnectAsync(smtpSettings.ServerAddress, smtpSettings.Port, SecureSocketOptions.None);
                            break;
                        case SMTPEncryptionType.TLS:
                            // TLS maps to STARTTLS: the connection starts in plain text and is
                            // upgraded, which suits submission ports such as 587.
                            await smtp.ConnectAsync(smtpSettings.ServerAddress, smtpSettings.Port, SecureSocketOptions.StartTls);
                            break;
                        case SMTPEncryptionType.SSL:
                            // SSL maps to implicit TLS from the first byte, as used on port 465; a
                            // mismatch here usually surfaces as the handshake failure handled
                            // below.
                            await smtp.ConnectAsync(smtpSettings.ServerAddress, smtpSettings.Port, SecureSocketOptions.SslOnConnect);
                            break;
                        case SMTPEncryptionType.Auto:
                            // Auto leaves MailKit to choose between implicit TLS and STARTTLS
                            // based on the port and the server's capabilities.
                            await smtp.ConnectAsync(smtpSettings.ServerAddress, smtpSettings.Port, SecureSocketOptions.Auto);
                            break;
                    }

                    // Authenticate if required
                    if (!smtpSettings.DisableAuthentication)
                    {
                        var password = smtpSettings.Password ?? throw new InvalidOperationException("Password is required when authentication is enabled.");
                        // Authentication has to follow the connect and precede the send; the same
                        // Username is used as the login and as the From fallback.
                        await smtp.AuthenticateAsync(smtpSettings.Username, password);
                    }

                    await smtp.SendAsync(email);
                    // Passing true sends QUIT so the server closes the session cleanly before the
                    // client is disposed.
                    await smtp.DisconnectAsync(true);
                }

                return emailResponse;
            }
            catch (MailKit.Security.SslHandshakeException ex)
            {
                // A handshake failure usually means the Security setting does not match what the
                // port expects, so the message points the user to that setting.
                string errorMessage = "SSL/TLS handshake failed. Try changing the Security setting (None, TLS, or SSL) to match your server's requirements.";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (MailKit.Security.AuthenticationException ex)
            {
                // Raised when the server rejects the login; both this and the handshake case are
                // flagged as configuration errors, so the caller can show the message to the user.
                string errorMessage = "Authentication failed. Please verify your username and password are correct.";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (MailKit.Net.Smtp.SmtpCommandException ex)
            {
                // Command errors carry the server's reply, such as a refused recipient or sender,
                // and its text is passed through in the message.
                string errorMessage = $"SMTP server error: {ex.Message}";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (MailKit.Net.Smtp.SmtpProtocolException ex)
            {
                // Protocol errors arise when the server's replies do not follow SMTP; the library
                // message is appended as is.
                string errorMessage = $"SMTP protocol error: {ex.Message}";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Socket failures (unknown host, refused port) are reported with fixed text, while
                // the exception itself is kept in Exception for logging.
                string errorMessage = $"Could not connect to SMTP server. Please verify the server address and port are correct, and that the server is accessible.";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (TimeoutException ex)
            {
                // This catch and the ones above it are flagged as configuration errors; only the
                // final catch-all leaves the flag false.
                string errorMessage = $"Connection timed out. Please check the server address, port, and firewall settings.";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex,
                    IsUserConfigurationError = true
                };
            }
            catch (Exception ex)
            {
                // Anything not matched above lands here with IsUserConfigurationError left false,
                // so the caller treats it as a system fault.
                string errorMessage = $"Email sending failed: {ex.Message}";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex
                };
            }
        }

        /// <summary>
        /// Sends through the valdetor API using the tenant's name and API secret as credentials. It
        /// falls back to the credentials AuthHelper gives for null arguments when there is no
        /// tenant or the tenant is not found.
        /// </summary>
        public static async Task<IEmailResponse> SendEmailUsingValdetorEmailClient(Guid? tenantId, string subject, string content, IEnumerable<string> emails, IEnumerable<Models.EmailAttachment> attachments = null)
        {
            var serverSettingsHelper = new ServerSettingsHelper();

            try
            {
                // These default credentials stay in use unless a matching tenant row is found
                // below.
                AuthInfo authInfo = AuthHelper.GetAuthInfo(null, null);
                if (tenantId != null)
                {
                    string connectionString = serverSettingsHelper.GetDBConnectionString();
                    if (string.IsNullOrWhiteSpace(connectionString))
                    {
                        // This throw is caught by the method's own catch, so the caller sees
                        // "Error sending email using email client." and this text appears only on
                        // Exception.
                        throw new ArgumentNullException("A valid database connection string is required to send email using valdetor email client.");
                    }

                    var database = new ValdetorDatabase(connectionString);
                    // tenantId is known to be non-null here, so the cast only unwraps it.
                    var tenant = database.Tenants.GetTenantById((Guid)tenantId);
                    if (tenant != null)
                    {
                        authInfo = AuthHelper.GetAuthInfo(tenant.Name, tenant.ApiSecret);
                    }
                }

                // Missing credentials stop the send before any request is made, and the message
                // points to the license rather than to the mail settings.
                if (string.IsNullOrWhiteSpace(authInfo.Username) || string.IsNullOrWhiteSpace(authInfo.Password))
                {
                    string failedToAuthorizeUserMessage = "Unable to authorize user please check the license.";
                    return new EmailResponse
                    {
                        Success = false,
                        ErrorMessage = failedToAuthorizeUserMessage
                    };
                }

                // ToArray takes a snapshot of the recipients, so later changes to the source
                // sequence do not affect this request.
                var model = new SendEmailRequest
                {
                    Subject = subject,
                    HtmlContent = content,
                    ToEmails = emails.ToArray()
                };

                // The shared attachment model is copied into the engine's own type. With no
                // attachments an empty array is sent rather than null.
                var list = new List<Engine.Email.Models.EmailAttachment>();
                if (attachments != null)
                {
                    foreach (var attachment in attachments)
                    {
                        list.Add(new Engine.Email.Models.EmailAttachment
                        {
                            Data = attachment.Data,
                            Filename = attachment.Filename
                        });
                    }
                }

                string apiBaseUrl = serverSettingsHelper.GetAPIBaseUrl();
                if (string.IsNullOrWhiteSpace(apiBaseUrl))
                {
                    // Like the connection string check, this throw ends in the catch below and
                    // yields the generic client error message.
                    throw new ArgumentNullException("A valid API base url is required to send email using valdetor email client.");
                }

                var client = new EmailClient(apiBaseUrl);
                // Credentials are sent with each request rather than held by the client, and a new
                // client is created for every send.
                var serviceReturn = await client.SendWithAttachments(model, authInfo.Username, authInfo.Password, list.ToArray());

                // Only ValdetorApiResult.Success counts; the API's own error message is passed
                // through unchanged.
                return new EmailResponse
                {
                    Success = serviceReturn.Result == ValdetorApiResult.Success,
                    ErrorMessage = serviceReturn.ErrorMessage
                };
            }
            catch (Exception ex)
            {
                string failedToSendMessage = "Error sending email using email client.";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = failedToSendMessage,
                    Exception = ex
                };
            }
        }

        /// <summary>
        /// Sends an email using Microsoft Graph API
        /// </summary>
        /// <param name="graphSettings">Graph email settings</param>
        /// <param name="subject">Email subject</param>
        /// <param name="content">Email content (HTML)</param>
        /// <param name="toEmails">Recipient email addresses</param>
        /// <param name="attachments">Optional email attachments</param>
        /// <returns>Email response indicating success or failure</returns>
        public static async Task<IEmailResponse> SendEmailUsingGraphClient(GraphServerSettings graphSettings, string subject, string content, IEnumerable<string> toEmails, IEnumerable<Models.EmailAttachment> attachments = null)
        {
            // Validate settings
            if (string.IsNullOrWhiteSpace(graphSettings.TenantId))
            {
                // As with SMTP, these checks run outside the try and assume graphSettings is
                // non-null, which SendEmail checks before calling.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Azure Tenant ID is required."
                };
            }

            if (string.IsNullOrWhiteSpace(graphSettings.ClientId))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Application (Client) ID is required."
                };
            }

            if (string.IsNullOrWhiteSpace(graphSettings.ClientSecret))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Client Secret is required."
                };
            }

            if (string.IsNullOrWhiteSpace(graphSettings.FromEmail))
            {
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "From Email Address is required."
                };
            }

            // Everything from here on is inside the try, so configuration and credential errors
            // raised by the Graph service become typed responses.
            try
            {
                // Create Graph email options
                var options = new GraphEmailOptions
                {
                    TenantId = graphSettings.TenantId,
                    ClientId = graphSettings.ClientId,
                    ClientSecret = graphSettings.ClientSecret,
                    FromEmail = graphSettings.FromEmail,
                    FromDisplayName = graphSettings.FromDisplayName
                };

                // Create Graph email service
                var graphService = new GraphEmailService(options);

                // Convert attachments to Graph format
                List<Engine.Email.Models.EmailAttachment> emailAttachments = null;
                // emailAttachments stays null when there is nothing to attach, which steers the
                // send below to the plain HTML call.
                if (attachments != null && attachments.Any())
                {
                    emailAttachments = attachments.Select(a => new Engine.Email.Models.EmailAttachment
                    {
                        Data = a.Data,
                        Filename = a.Filename
                    }).ToList();
                }

                // Send email via Microsoft Graph
                Engine.Email.Models.EmailServiceResponse response;
                if (emailAttachments != null && emailAttachments.Any())
                {
                    // Only this call takes attachments; both calls receive the content before the
                    // subject.
                    response = await graphService.SendEmailFromHTMLAttachments(content, subject, emailAttachments, toEmails);
                }
                else
                {
                    response = await graphService.SendEmailFromHTML(content, subject, toEmails);
                }

                // Only 200 counts as success; for example, a 400 reply gives "Graph API returned
                // status: BadRequest" because the status enum prints by name.
                var success = response.StatusCode == HttpStatusCode.OK;
                return new EmailResponse
                {
                    Success = success,
                    ErrorMessage = success ? null : $"Graph API returned status: {response.StatusCode}"
                };
            }
            catch (ArgumentException argEx)
            {
                // ArgumentNullException derives from ArgumentException, so null-argument failures
                // also land here and are marked as configuration errors.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = $"Configuration error: {argEx.Message}",
                    Exception = argEx,
                    IsUserConfigurationError = true
                };
            }
            catch (AuthenticationFailedException authEx)
            {
                // AuthenticationFailedException comes from Azure.Identity when a token cannot be
                // obtained with the tenant ID, client ID and secret, hence the fixed guidance
                // text.
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = "Authentication failed. Please verify your Tenant ID, Client ID, and Client Secret are correct.",
                    Exception = authEx,
                    IsUserConfigurationError = true
                };
            }
            catch (Exception ex)
            {
                // Other failures keep the exception's own message after a Graph-specific prefix
                // and leave IsUserConfigurationError false.
                string errorMessage = $"Failed to send email via Microsoft Graph: {ex.Message}";
                return new EmailResponse
                {
                    Success = false,
                    ErrorMessage = errorMessage,
                    Exception = ex
                };
            }
        }
    }
}
