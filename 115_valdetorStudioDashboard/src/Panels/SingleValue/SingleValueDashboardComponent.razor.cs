/*
 * Blazor component that shows one panel value as text. OnInitialized calls Update, which copies
 * the block's output value into Data, rebuilds Options and Title from the panel, deserializes the
 * block's DisplaySettings JSON and sets colors. Any exception there sets ErrorState and
 * ErrorMessage and is logged. GetFormattedString turns Data into display text: it can take
 * absolute values, then picks a formatter by runtime type. RefreshPanel reruns Update and renders
 * twice with RefreshingPanel toggled, while UpdatePanel only recalculates colors.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.SimpleComponents;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Shared.Services;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Engine.Blocks.Selectors;
using valdetor.BlockViews;
using System.Globalization;
using valdetor.Types.Formatters;
using valdetor.Super.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace valdetor.Studio.Dashboard.Panels.SingleValue
{
	public partial class SingleValueDashboardComponent : DashboardPanelComponentBase
	{
		/// <summary>
		/// BrowserLocal supplies the culture name used for TimeSpan formatting.
		/// </summary>
		[Inject]
		public required SharedComponentData ComponentData { get; set; }


		/// <summary>
		/// Null when the block or its output is missing; it is then shown as "N/A".
		/// </summary>
		public object Data { get; set; } = null;
		public SingleValueOptions Options { get; set; } = null;

		public bool ErrorState { get; set; } = false;
		public string ErrorMessage { get; private set; } = null;
		public bool IsReady { get; private set; }

		public bool ParametersChanged { get; private set; } = false;


		/// <summary>
		/// Stays null until a block with non-empty DisplaySettings JSON is loaded; null means
		/// absolute values are off.
		/// </summary>
		private SingleValuePanelDisplaySettings DisplaySettings { get; set; } = null;

		protected override void OnInitialized()
		{
			try
			{
				// Update runs before base.OnInitialized, so if Update throws, the base call is
				// skipped.
				Update();
				base.OnInitialized();
			}
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				ErrorState = true;
				MessageService.LogError("Unable to load panel.", e);
			}

		}

		public void Update()
		{
			Data = DashboardBlock?.Output?.OutputValue ?? null;
			LoadComponentParameters();
			SetColors();
		}

		public override async Task UpdatePanel()
		{
			SetColors();
			await Task.CompletedTask;
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// IsReady becomes true only after the first render, and a second render is requested
			// so markup gated on it can appear.
			if(firstRender)
			{
				IsReady = true;
				await InvokeAsync(StateHasChanged);
			}
		}

		public override void LoadComponentParameters()
		{
			// A fresh instance on each load keeps a stale FormatText from surviving. The "as
			// string" cast makes a non-string entry null.
			Options = new SingleValueOptions();

			if (DashboardPanel?.ExtraOptions != null)
			{
				if (DashboardPanel.ExtraOptions.TryGetValue("FormatText", out var value))
				{
					Options.FormatText = value as string;
				}
				else
				{
					Options.FormatText = null;
				}
			}
			else
			{
				Options.FormatText = null;
			}

			if (DashboardPanel != null)
			{
				Title = DashboardPanel.Title;
			}
			else
			{
				Title = string.Empty;
			}

			// When no JSON is present, the previous DisplaySettings is kept. Invalid JSON throws
			// out of Update.
			if (DashboardBlock != null && !string.IsNullOrEmpty(DashboardBlock.DisplaySettings))
			{
				DisplaySettings = JsonSerializer.Deserialize<SingleValuePanelDisplaySettings>(DashboardBlock.DisplaySettings);
			}
		}

		private string GetFormattedString()
		{
			try
			{
				if (Data == null)
				{
					return "N/A";
				}

				var value = Data;

				// For example, -3.5 becomes 3.5. Byte, TimeSpan and other types pass through
				// unchanged. Math.Abs(int.MinValue) throws OverflowException, which the catch
				// below turns into "N/A".
				if (DisplaySettings?.CalculateAbsoluteValue == true)
				{
					value = value switch
					{
						double d => Math.Abs(d),
                        float f => Math.Abs(f),
                        decimal m => Math.Abs(m),
                        int i => Math.Abs(i),
                        long l => Math.Abs(l),
                        short s => Math.Abs(s),
                        _ => value
					};
				}

				// The culture falls back to en-US. FormatText must parse as a DisplayFormat name;
				// otherwise GetFormatHelper's default TimeSpan text is used. A null formatter
				// yields "N/A".
				if (value is TimeSpan span)
				{
					var options = new DisplayFormatterOption()
					{
						Culture = new CultureInfo(ComponentData?.BrowserLocal ?? "en-US")
					};

					if (!string.IsNullOrEmpty(Options?.FormatText) && Enum.TryParse(Options.FormatText, out DisplayFormat format))
					{
						return DisplayFormatterFactory.CreateFormatter(format, options)?
							.Format(span) ?? "N/A";
					}

					return GetFormatHelper.GetFormattedValue(span);
				}

                if (!string.IsNullOrEmpty(Options?.FormatText))
                {
                    // Only the floating and decimal types also pass TenantId, and bool ignores
                    // FormatText. Unlisted types, such as byte, use ToString.
                    return value switch
                    {
                        double d => GetFormatHelper.GetFormattedValue(d, Options.FormatText, TenantId),
                        float f => GetFormatHelper.GetFormattedValue(f, Options.FormatText, TenantId),
                        decimal m => GetFormatHelper.GetFormattedValue(m, Options.FormatText, TenantId),
                        int i => GetFormatHelper.GetFormattedValue(i, Options.FormatText),
                        long l => GetFormatHelper.GetFormattedValue(l, Options.FormatText),
                        short s => GetFormatHelper.GetFormattedValue(s, Options.FormatText),
                        string str => GetFormatHelper.GetFormattedValue(str, Options.FormatText),
                        DateTime dt => GetFormatHelper.GetFormattedValue(dt, Options.FormatText),
                        DateTimeOffset dto => GetFormatHelper.GetFormattedValue(dto, Options.FormatText),
                        bool b => GetFormatHelper.GetFormattedValue(b),
                        _ => value.ToString() ?? "N/A"
                    };

                }

                // Same dispatch by type, but no format text is passed.
                return value switch
                {
                    double d => GetFormatHelper.GetFormattedValue(d, null, TenantId),
                    float f => GetFormatHelper.GetFormattedValue(f, null, TenantId),
                    decimal m => GetFormatHelper.GetFormattedValue(m, null, TenantId),
                    int i => GetFormatHelper.GetFormattedValue(i, null),
                    long l => GetFormatHelper.GetFormattedValue(l, null),
                    short s => GetFormatHelper.GetFormattedValue(s, null),
                    string str => GetFormatHelper.GetFormattedValue(str),
                    DateTime dt => GetFormatHelper.GetFormattedValue(dt),
                    DateTimeOffset dto => GetFormatHelper.GetFormattedValue(dto),
                    bool b => GetFormatHelper.GetFormattedValue(b),
                    _ => value.ToString() ?? "N/A"
                };
            }

            catch (Exception e)
            {
                // Errors are shown through MessageService and rendered as "N/A" instead of
                // propagating.
                MessageService?.ShowError("Unable to calculate data.", e);
                return "N/A";
            }
		}

		public override async Task RefreshPanel()
		{
			Update();
			// RefreshingPanel is true for exactly one render and false for the next, so markup
			// bound to it flashes once per refresh.
			RefreshingPanel = true;
			await InvokeAsync(StateHasChanged);
			RefreshingPanel = false;
			await InvokeAsync(StateHasChanged);
		}
	}
}
