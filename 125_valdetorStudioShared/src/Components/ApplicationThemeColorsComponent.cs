/*
 * Renders a style element of CSS custom properties built from ApplicationTheme's color lists, then
 * cascades itself around its child content. On init it subscribes to the application state's
 * color-refresh event and builds the CSS. Each refresh keeps the previous CSS, rebuilds, and
 * renders twice: first the old CSS with Refresh set, then the new CSS. Dispose removes the event
 * handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Studio.Shared.Components
{
	public class ApplicationThemeColorsComponent : ComponentBase, IDisposable
	{
		[CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

		[Parameter] public RenderFragment ChildContent { get; set; }

		public bool Refresh { get; set; }

		public string StyleCSS { get; set; }

		public string OldStyleCSS { get; set; }

		protected override void OnInitialized()
		{
			ApplicationState.OnRefreshApplicationColors += ApplicationState_OnRefreshApplicationColors;
			StyleCSS = GenerateCSSVariables();
			// Starting the old copy equal to the current CSS means the first refresh has prior CSS
			// to render.
			OldStyleCSS = StyleCSS ?? "";
		}

		private async Task ApplicationState_OnRefreshApplicationColors()
		{
			await RefreshVariables();
		}

		private string GenerateCSSVariables()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(":root {");

			foreach (var setting in ApplicationTheme.ApplicationColors)
			{
				var name = setting.Name;

				if (name == "warning" || name == "danger" || name == "info" || name == "success")
				{
					// For the four status colors, the first character is dropped and "--site"
					// prefixed, so a variable beginning "--warning" becomes "--site-warning".
					builder.AppendLine($"{"--site"}{setting.CSSVariable.Remove(0, 1)}");
				}
				else
				{
					builder.AppendLine($"{setting.CSSVariable}");
				}
			}

			foreach (var setting in ApplicationTheme.CustomApplicationColors)
			{
				builder.AppendLine(setting.CSSVariable);
			}

			builder.AppendLine("}");

			return builder.ToString();
		}

		private async Task RefreshVariables()
		{
			OldStyleCSS = StyleCSS ?? "";
			StyleCSS = GenerateCSSVariables();

			// The two style branches use different sequence numbers, so toggling Refresh makes the
			// renderer swap the style element rather than patch its text; the short delays let
			// each render happen before the flag changes again.
			Refresh = true;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			Refresh = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		public void Dispose()
		{
			// Unsubscribing stops the shared state from calling this instance after disposal.
			ApplicationState.OnRefreshApplicationColors -= ApplicationState_OnRefreshApplicationColors;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (!Refresh)
			{
				builder.OpenElement(0, "style");
				builder.AddContent(1, StyleCSS);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(2, "style");
				builder.AddContent(3, OldStyleCSS);
				builder.CloseElement();
			}

			builder.OpenComponent<CascadingValue<ApplicationThemeColorsComponent>>(4);
			builder.AddAttribute(5, "Value", this);
			builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
			{
				childBuilder.AddContent(7, ChildContent);
			}));
			builder.CloseComponent();
		}
	}
}
