using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.Welcome;

/// <summary>
/// Welcome page component
/// Displays prominent CSV upload and training resources
/// </summary>
public partial class Welcome : ComponentBase
{
	/// <summary>
	/// Missing Welcome.* keys render as the key name itself.
	/// </summary>
	[Inject]
	public required IStringLocalizer<SharedResources> L { get; set; }
	/// <summary>
	/// Raised by the upload button; unbound, clicking does nothing.
	/// </summary>
	[Parameter]
	public EventCallback OnUploadCSV { get; set; }
}
