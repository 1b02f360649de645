using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Shared.Pages.Actions.Components.Wizard;
using valdetor.Studio.Shared.Helpers;

namespace valdetor.Studio.Shared.Pages.Actions.Components.Scheduler
{
	public partial class ActionsScheduler
	{
	}
}
