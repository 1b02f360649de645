/*
 * Lets the user pick one activity from the case view's log, using each activity's name as the
 * value and its display name as the label, and reports the choice through a two-way bound
 * SelectedActivity.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents.ActivitySelection
{
	public partial class ActivitySelector : ComponentBase
	{
		[Parameter]
		public SuperCaseView CaseView { get; set; }

		[Parameter]
		public string SelectedActivity { get; set; }
		[Parameter]
		public EventCallback<string> SelectedActivityChanged { get; set; }

		private IEnumerable<(string Value, string Display)> ValidActivities { get; set; }
		private bool Reset { get; set; }

		protected override void OnInitialized()
		{
			ValidActivities = Enumerable.Empty<(string Value, string Display)>();
			// Stays true from initialization until the options are loaded after the first render.
			Reset = true;
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				SetValidActivities();
				Reset = false;

				// Yields once, then asks for a re-render, because no new render follows
				// OnAfterRenderAsync on its own and the loaded options would otherwise not show.
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}
		}

		private void SetValidActivities()
		{
			var activities = CaseView.Log.ActivityInfoList.GetList();

			// A null list leaves the empty option set from OnInitialized.
			if (activities != null)
				ValidActivities = activities.Select(a => (a.ActivityName, a.DisplayName));
		}
		private void HandleOnActivityChanged(string args)
		{
			SelectedActivity = args;
			SelectedActivityChanged.InvokeAsync(SelectedActivity);
		}
	}
}
