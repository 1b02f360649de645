using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Forms;

namespace valdetor.Studio.Shared.Pages.ValdetorApps.Components
{
	/// <summary>
	/// Shared base for sections that edit one app. ValdetorApp is not required and may be null, so
	/// derived sections must check it before use. ApplicationState is only set when an ancestor
	/// cascades an ValdetorApplicationState.
	/// </summary>
	public class BaseAppComponent : ComponentBase
	{
		/// <summary>
		/// A cascading parameter for the common valdetor application state for the Blazor UI.
		/// </summary>
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		/// <summary>
		/// Localizer for the UI string values
		/// </summary>
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		/// <summary>
		/// The App to edit details for
		/// </summary>
		[Parameter]
		public AppDTO ValdetorApp { get; set; }

		/// <summary>
		/// Are we in edit or new mode?
		/// </summary>
		[Parameter]
		public bool EditMode { get; set; }

		/// <summary>
		/// The Blazor navigation manager
		/// </summary>
		[Inject]
		public required NavigationManager Navigator { get; set; }

		/// <summary>
		/// Service for the message toasts system
		/// </summary>
		[Inject]
		public required valdetor.Shared.Services.MessageService MessageService { get; set; }

		/// <summary>
		/// The valdetor database service
		/// </summary>
		[Inject]
		public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }
	}
}
