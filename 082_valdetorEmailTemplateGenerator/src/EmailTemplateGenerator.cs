/*
 * Builds the HTML bodies of outgoing emails. Each kind of message has its own email component. The
 * constructor fixes the base URL, product version, tenant name, theme colors and the flag passed
 * on as ShowValdetorDetials. Every Generate method copies these into a fresh EmailTemplateDetails,
 * adds a logo path from GetDefaultLogoPath, and sets its own default title and subject. It then
 * registers that details object as a service on a new TemplateGenerator, binds the model to a
 * component parameter, and renders. Every method except GenerateRawEmail wraps the result in
 * EmailDefaultLayout. Failures are logged and rethrown with `throw;`, so callers get the original
 * exception and stack trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using valdetor.Email.Alert.Dto;
using valdetor.Email.TemplateGenerator.Templates.Alerts;
using valdetor.Email.TemplateGenerator.Templates.ConfirmAccount;
using valdetor.Email.TemplateGenerator.Templates.Data;
using valdetor.Email.TemplateGenerator.Templates.ValdetorMondays;
using valdetor.Email.TemplateGenerator.Templates.PasswordReset;
using valdetor.Email.TemplateGenerator.Templates.Shared;
using valdetor.Email.TemplateGenerator.Templates.TwoFactorLogin;
using valdetor.Email.TemplateGenerator.Templates.Welcome;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Types;
using valdetor.SuperLogging;

namespace valdetor.Email.TemplateGenerator
{
	/// <summary>
	/// An instance holds no state that changes after construction. Each Generate call looks up the
	/// logo again, so a logo file added to the OEM folder later is used by the next email built.
	/// </summary>
	public class EmailTemplateGenerator
	{
		/// <summary>
		/// used for outgoing email message when running valdetor.Studio.SAAS
		/// </summary>
		/// <param name="colors">UI theme </param>
		public EmailTemplateGenerator(string baseUrl, bool isValdetorSass, string productVersion, string tenantDisplayName = null, Dictionary<string, string> colors = null)
		{
			BaseUrl = baseUrl;
			IsValdetorSass = isValdetorSass;
			ProductVersion = productVersion;
			TenantName = tenantDisplayName;
			// A null colors argument falls back to the application theme's colors. A dictionary
			// that is passed replaces the theme colors outright; it is not merged with them.
			ApplicationColors = colors ?? ApplicationTheme.GetApplicationColors();
		}

		public string BaseUrl { get; private set; }

		public string ProductVersion { get; private set; }

		public string TenantName { get; private set; }

		public Dictionary<string, string> ApplicationColors { get; private set; }

		public bool IsValdetorSass { get; private set; }

		private string GetDefaultLogoPath()
		{
			// Assume we are not running in OEM mode and give the original logo path
			try
			{
				string normalLogo = "_content/valdetor.Studio.Shared/images/valdetorLogo/1x/valdetorLogoDarkEmail.png";

				// The folder path comes from a helper; if that folder does not exist, the default
				// logo is used without touching the file system further.
				var oemDirectory = CyraNexDirectoryHelper.GetOEMFolderDirectory();
				string logoname = "logo";
				// Assume we are not running in OEM mode and give the original logo path
				if (!Directory.Exists(oemDirectory))
				{
					return normalLogo;
				}

				var fileNames = Directory.GetFiles(oemDirectory);
				if (fileNames != null && fileNames.Length > 0)
				{
					// Only the first matching entry in the order Directory.GetFiles returns is
					// considered, and the match is a case-sensitive substring test on the full
					// path.
					var logo = fileNames.FirstOrDefault(x => x.Contains(logoname));

					if (!string.IsNullOrWhiteSpace(logo))
					{
						var name = System.IO.Path.GetFileName(logo);

						// The extension is lower-cased before comparison. For example,
						// "company_logo.PNG" yields ".png" and the method returns
						// "oem/company_logo.PNG" with the file name's original casing kept.
						var ext = Path.GetExtension(name)?.ToLower();

						// If the first match is not an svg, jpg, jpeg or png, the method does not
						// look for another file; it falls straight back to the default logo.
						if (ext == ".svg" || ext == ".jpg" || ext == ".jpeg" || ext == ".png")
						{
							return $"oem/{name}";
						}
						else
						{
							// if the file found does not have one of the extension match it is some other file.
							return normalLogo;
						}
					}
				}

				// this is the path from valdetor.studio.shared
				return normalLogo;
			}
			catch (Exception)
			{
				// asume we are not on an oem build or issue occured so use original logo
				return "_content/valdetor.Studio.Shared/images/valdetorLogo/1x/valdetorLogoDarkEmail.png";
			}
		}

		/// <summary>
		/// The subject starts as "Show Data". Title, subtitle and subject arguments override the
		/// details only when they are not null, empty or whitespace. For example, subject "  "
		/// leaves the subject as "Show Data", and a blank title leaves Title at whatever
		/// EmailTemplateDetails holds by default.
		/// </summary>
		public EmailGeneratorResult GenerateShowDataGridsEmail(List<ShowData> model, string title, string subtitle, string subject, string bodyText)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails()
				{
					Subject = "Show Data",

					LogoUrl = GetDefaultLogoPath(),

					BodyText = bodyText,

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				if (!string.IsNullOrWhiteSpace(title))
				{
					emailTemplateDetails.Title = title;
				}

				if (!string.IsNullOrWhiteSpace(subtitle))
				{
					emailTemplateDetails.SubTitle = subtitle;
				}

				if (!string.IsNullOrWhiteSpace(subject))
				{
					emailTemplateDetails.Subject = subject;
				}

				Log.Information("GenerateShowDataGridsEmail: EmailShowDataGrids");

				// The builder order is: register the details object as a service for the component
				// to resolve, bind the list to the component's Model parameter, choose the layout,
				// then render. Set throws if the component has no [Parameter] property named
				// Model.
				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailShowDataGrids>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Model, model)
					.UseLayout<EmailDefaultLayout>()
					.Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateShowDataGridsEmail");
				// A bare throw keeps the original stack trace after the error has been logged.
				throw;
			}
		}

		/// <summary>
		/// This method has no title, subtitle or subject arguments, so the subject is always
		/// "valdetor Mondays" and no body text is set.
		/// </summary>
		public EmailGeneratorResult GenerateValdetorMondayEmail(ValdetorMonday model)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails()
				{
					Subject = "valdetor Mondays",

					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailValdetorMonday>()
				  .AddService(emailTemplateDetails)
				  .Set(x => x.Model, model)
				  .UseLayout<EmailDefaultLayout>()
				  .Generate();

                return generatorResult;

			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateValdetorMondayEmail");
				throw;
			}
		}

		/// <summary>
		/// Same pattern as the data-grid email. The subject defaults to "Alerts", the body text is
		/// always copied, and title, subtitle and subject replace the defaults only when they hold
		/// non-whitespace text.
		/// </summary>
		public EmailGeneratorResult GenerateAlertsEmail(ValdetorAlerts model, string title, string subtitle, string subject, string bodyText)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails()
				{
					Subject = "Alerts",
					LogoUrl = GetDefaultLogoPath(),
					BodyText = bodyText,

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				if (!string.IsNullOrWhiteSpace(title))
				{
					emailTemplateDetails.Title = title;
				}

				if (!string.IsNullOrWhiteSpace(subtitle))
				{
					emailTemplateDetails.SubTitle = subtitle;
				}

				if (!string.IsNullOrWhiteSpace(subject))
				{
					emailTemplateDetails.Subject = subject;
				}

				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailAlerts>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Model, model)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateAlertsEmail");
				throw;
			}
		}

		/// <summary>
		/// The title and subject are fixed; only the model varies between calls.
		/// </summary>
		public EmailGeneratorResult GenerateTwoFactorEmail(TwoFactorLoginEmailModel model)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = "Two-Factor Login Request",
					Subject = "Two-Factor Login Request",
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailTwoFactorLogin>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Model, model)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateTwoFactorEmail");
				throw;
			}
		}

		/// <summary>
		/// The title and subject are fixed as "Reset Password Request".
		/// </summary>
		public EmailGeneratorResult GenerateResetPasswordEmail(Templates.PasswordReset.ResetEmailModel model)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = "Reset Password Request",
					Subject = "Reset Password Request",
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};


				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailResetPassword>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.ResetEmailModel, model)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateResetPasswordEmail");
				throw;
			}
		}

		/// <summary>
		/// The title and subject are fixed as "Confirm Account Request".
		/// </summary>
		public EmailGeneratorResult GenerateAccountConfirmationEmail(ConfirmAccountModel model)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = "Confirm Account Request",
					Subject = "Confirm Account Request",
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};


				EmailGeneratorResult generatorResult = new TemplateGenerator<EmailConfirmAccount>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Model, model)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateAccountConfirmationEmail");
				throw;
			}
		}

		/// <summary>
		/// The title keeps its trailing space exactly as given; the subject is fixed as "Welcome
		/// Email".
		/// </summary>
		public EmailGeneratorResult GenerateWelcomeUserEmail(WelcomeUserEmailModel model)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = "Welcome ",
					Subject = "Welcome Email",
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				EmailGeneratorResult generatorResult = new TemplateGenerator<WelcomeUserEmail>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Model, model)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateWelcomeUserEmail");
				throw;
			}
		}

		/// <summary>
		/// A null or whitespace title becomes "valdetor Studio Email", and a null or whitespace
		/// subject becomes "An email from valdetor".
		/// </summary>
		public EmailGeneratorResult GenerateRawEmail(string content, string title, string subject)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = string.IsNullOrWhiteSpace(title) ? "valdetor Studio Email" : title,
					Subject = string.IsNullOrWhiteSpace(subject) ? "An email from valdetor" : subject,
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				// No layout is applied here, so only the EmailRaw component's own markup, with the
				// content string bound to Content, is passed to the MJML renderer.
				EmailGeneratorResult generatorResult = new TemplateGenerator<Templates.Raw.EmailRaw>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Content, content)
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in mailGeneratorResult GenerateRawEmail");
				throw;
			}
		}

		/// <summary>
		/// A title or subject that is null or whitespace falls back to "AI Auto Report".
		/// </summary>
		public EmailGeneratorResult GenerateAIReportEmail(string htmlContent, string title, string subject, string attachmentNote = null)
		{
			try
			{
				EmailTemplateDetails emailTemplateDetails = new EmailTemplateDetails
				{
					Title = string.IsNullOrWhiteSpace(title) ? "AI Auto Report" : title,
					Subject = string.IsNullOrWhiteSpace(subject) ? "AI Auto Report" : subject,
					LogoUrl = GetDefaultLogoPath(),

					BaseUrl = this.BaseUrl,
					ProductVersion = this.ProductVersion,

					ShowValdetorDetials = IsValdetorSass,
					TenantName = this.TenantName,
					ApplicationColors = this.ApplicationColors
				};

				Log.Information("GenerateAIReportEmail: EmailAIReport");

				EmailGeneratorResult generatorResult = new TemplateGenerator<Templates.AIReport.EmailAIReport>()
				   .AddService(emailTemplateDetails)
				   .Set(x => x.Content, htmlContent)
				   .Set(x => x.AttachmentNote, attachmentNote)
				   .UseLayout<EmailDefaultLayout>()
				   .Generate();

                return generatorResult;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error generating email in GenerateAIReportEmail");
				throw;
			}
		}
	}
}
