/*
 * Renders a search form with a text input bound to SearchString and a button whose label and
 * placeholder come from parameters. Submitting the form calls OnSearch directly, and IsLoading
 * disables both controls and dims the button. HandleOnSearchClick wraps OnSearch in an IsLoading
 * on/off cycle with re-renders in between. The Reload flag is set whenever parameters arrive and
 * cleared after the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Search;

public class SearchComponent : ComponentBase
{
	[Inject] private ILogger<SearchComponent> Logger { get; set; }
	[Inject] protected MessageService MessageService { get; set; } = default!;

	[Parameter] public EventCallback OnSearch { get; set; }
	/// <summary>
	/// Typing updates this property locally when the change event fires. No change callback is
	/// raised to the parent.
	/// </summary>
	[Parameter] public string SearchString { get; set; }
	[Parameter] public string PlaceholderText { get; set; } = "Search Investigation";
	[Parameter] public string SearchButtonText { get; set; } = "Search";

	[Parameter]
	public bool IsLoading { get; set; }

	public bool Reload { get; set; }

	/// <summary>
	/// Any exception is logged with the type and method name and also shown to the user through
	/// MessageService.
	/// </summary>
	protected override void OnParametersSet()
	{
		try
		{
			if (!Reload)
			{
				Reload = true;
			}
		}
		catch (System.Exception ex)
		{
			Logger.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Clears the flag set in OnParametersSet once that render has finished. It is also cleared on
	/// the first render.
	/// </summary>
	protected override void OnAfterRender(bool firstRender)
	{
		if (Reload || firstRender)
		{
			Reload = false;
		}
	}

	/// <summary>
	/// The IsLoading check stops a second run while a search is in progress. Each short delay
	/// yields before StateHasChanged, so the disabled state is drawn before OnSearch runs and the
	/// enabled state is drawn after it completes.
	/// </summary>
	private async void HandleOnSearchClick()
	{
		if (!IsLoading)
		{
			IsLoading = true;
			await Task.Delay(1);
			StateHasChanged();
			await OnSearch.InvokeAsync();
			IsLoading = false;
			await Task.Delay(1);
			StateHasChanged();
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "form");
		// An HTML button without a type attribute acts as a submit button, so clicking the button
		// below also raises this handler.
		__builder.AddAttribute<System.EventArgs>(1, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>((object) this, OnSearch));
		__builder.OpenElement(2, "div");
		__builder.AddAttribute(3, "class", "tw-flex-1 tw-flex tw-self-end tw-h-10");
		__builder.OpenElement(4, "input");
		__builder.AddAttribute(5, "class", "tw-flex-1 tw-rounded-l-md tw-bg-containerwrapper tw-bg-opacity-20 tw-px-4 tw-text-sm tw-w-80");
		__builder.AddAttribute(6, "placeholder", PlaceholderText);
		__builder.AddAttribute(7, "disabled", IsLoading);
		__builder.AddAttribute(8, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(SearchString));
		__builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(9, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, new System.Action<string>((string __value) => { SearchString = __value; }), SearchString, null));
		__builder.SetUpdatesAttributeName("value");
		__builder.CloseElement();
		__builder.AddMarkupContent(10, "\r\n        ");
		__builder.OpenElement(11, "button");
		__builder.AddAttribute(12, "class", "tw-w-28 tw-bg-primary tw-text-white tw-rounded-r-md tw-text-sm " + (IsLoading ? "tw-bg-opacity-50" : ""));
		__builder.AddAttribute(13, "disabled", IsLoading);
		__builder.AddContent(14, SearchButtonText);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.CloseElement();
	}
}
