using Microsoft.AspNetCore.Components;
namespace valdetor.Studio.Shared.Pages.Actions.Components
{
	public partial class ActionsParameterComponent : BaseActionComponent
	{
	}
}
