/*
 * Lets a user replace or remove the application's logo. On start it builds the allowed extensions
 * from an enum and loads the current logo source. An upload is checked for extension and size,
 * resized unless it is SVG, and saved through ServerSettingsHelper. After an upload, as after a
 * delete, the logo source is reread, the application state is updated and an UpdatedLogoEvent is
 * published so other listeners can refresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Events;
using valdetor.Studio.Helpers;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
	public partial class ApplicationLogoComponent : ComponentBase
	{
		/// <summary>
		/// Comma-joined form of FileTypes, such as ".a,.b"; it stays null when the enum has no
		/// names.
		/// </summary>
		private String AcceptableFileTypes { get; set; }

		/// <summary>
		/// Set false at the start of each upload attempt and true only after the logo has been
		/// saved and announced.
		/// </summary>
		private Boolean Uploaded { get; set; }

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Inject]
		public required ILogger<ApplicationLogoComponent> Log { get; set; }

		[Inject]
		public required valdetor.Shared.Services.MessageService MessageService { get; set; }

		[Inject]
		public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

		[Inject]
		public required ServerSettingsHelper ServerSettingsHelper { get; set; }

		public List<String> FileTypes { get; private set; }

		public String OEMLogoSrc { get; private set; }

		protected override void OnInitialized()
		{
			try
			{
				// Runs before the logo is read, so FileTypes is filled even if GetOEMLogo throws.
				this.SetAcceptableFileType();
				this.OEMLogoSrc = this.ServerSettingsHelper.GetOEMLogo();
			}
			catch (Exception ex)
			{
				this.MessageService?.ShowError(ex);
			}
		} // protected override void OnInitialized()

		private void SetAcceptableFileType()
		{
			this.FileTypes = new List<String>();

			// Each enum name gets a leading dot to match the form Path.GetExtension returns.
			foreach (String fileType in Enum.GetNames<valdetor.Shared.Enums.ELogoImageExtention>())
			{
				this.FileTypes.Add($".{fileType}");
			}

			if (FileTypes.Any())
			{
				this.AcceptableFileTypes = String.Join(",", this.FileTypes);
			}
		} //private void SetAcceptableFileType()
		private async Task DeleteLogo()
		{
			try
			{
				// The file is deleted before the source is reread, so OEMLogoSrc reflects the
				// removal; the application state and session bus then pass the change on.
				this.ServerSettingsHelper.DeleteOEMLogo();
				this.OEMLogoSrc = this.ServerSettingsHelper.GetOEMLogo();
				this.ApplicationState.UpdateLogo();
				this.SessionBus?.Publish(new UpdatedLogoEvent());
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				this.MessageService.ShowSuccess("Logo Removed.");
			}
			catch (Exception ex)
			{
				this.MessageService?.ShowError(ex);
			}
		}

		/// <summary>
		/// Size in bytes: 5 × 1024 × 1024 = 5242880.
		/// </summary>
		private const Int64 FIVE_MEGABYTES = 5242880;
		private Int64 maxFileSizeMB = FIVE_MEGABYTES;

		private Double ConvertBytesToMegabytes(Int64 bytes)
		{
			// Divides by 1024 twice, so 5242880 bytes gives 5, the number shown in the size
			// warning.
			return (bytes / 1024f) / 1024f;
		}

		private async Task HandleOnChange(InputFileChangeEventArgs args)
		{
			try
			{
				this.Uploaded = false;
				// Yielding and rerendering here clears the uploaded state on screen before
				// validation and saving begin.
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				if (args?.File != null)
				{
					// The extension keeps its dot and case, and the list check below is an exact,
					// case-sensitive match; a null FileTypes makes the comparison false, so the
					// check is skipped.
					var extension = Path.GetExtension(args.File.Name);

					// test  extensions
					if (this.FileTypes?.Contains(extension) == false)
					{
						this.MessageService?.ShowWarning($"Unsupported file type. Please upload a logo of the following file type: {String.Join(' ', this.FileTypes)} ");
						return;
					}
					// test file size

					if (args.File.Size > this.maxFileSizeMB)
					{
						this.MessageService?.ShowWarning($"Unsupported file size. Please upload a logo file no greater than {this.ConvertBytesToMegabytes(maxFileSizeMB)}MB.");
						return;
					}

					// Blazor scales raster images to fit within 500x500, keeping the aspect ratio and
					// the original content type; SVG files are kept as uploaded.
					var resizedImageFile = String.Equals(extension, ".svg", StringComparison.OrdinalIgnoreCase)
						? args.File
						: await args.File.RequestImageFileAsync(args.File.ContentType, 500, 500);
					// The stored name is always "logo" plus the uploaded extension, so uploads of
					// the same type share one file name.
					var logoFileName = "logo" + Path.GetExtension(args.File.Name);
					using (var memoryStream = new MemoryStream())
					{
						// If the image to save is over 512000 bytes, the read throws and the
						// catch reports an upload error.
						await using Stream stream = resizedImageFile.OpenReadStream(maxAllowedSize: 512000);
						await stream.CopyToAsync(memoryStream);

						// Reset memory stream position to beginning
						memoryStream.Seek(0, SeekOrigin.Begin);

						// ToArray returns the whole buffer whatever the position, so the full
						// image bytes are saved.
						this.ServerSettingsHelper.SaveOEMLogo(memoryStream.ToArray(), logoFileName);
						OEMLogoSrc = this.ServerSettingsHelper.GetOEMLogo();
						this.ApplicationState.UpdateLogo();
						this.SessionBus?.Publish(new UpdatedLogoEvent());
						this.Uploaded = true;
						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in the upload path lands here and is reported with the exception
				// attached.
				this.MessageService?.ShowError("Error uploading logo.",
					 ex);
			}
		}
	} // public partial class ApplicationLogoComponent : ComponentBase
} // namespace valdetor.Studio.Shared.Pages.Theme.Components
