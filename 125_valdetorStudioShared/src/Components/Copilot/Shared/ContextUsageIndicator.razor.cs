using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Components.Copilot.Shared;

/// <summary>
/// Shows current context token usage compared to maximum.
/// Displays as a small line of text above the chat input.
/// </summary>
public class ContextUsageIndicator : ComponentBase
{
	[Inject] private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; } = default!;


	/// <summary>
	/// Current context tokens used.
	/// </summary>
	[Parameter]
	public int CurrentContextTokens { get; set; }

	/// <summary>
	/// Maximum tokens the LLM can handle.
	/// </summary>
	[Parameter]
	public int MaxContextTokens { get; set; } = 128000;

	/// <summary>
	/// Current usage percentage (0-100).
	/// </summary>
	[Parameter]
	public double ContextUsagePercent { get; set; }

	protected override void BuildRenderTree (RenderTreeBuilder builder)
	{
		// A zero or negative maximum hides the indicator completely rather than showing a
		// meaningless ratio.
		if (MaxContextTokens <= 0)
			return;

		var label = L["Copilot.Context.Usage"].Value;
		builder.OpenElement (0, "div");
		builder.AddAttribute (1, "class", "tw-text-[10px] tw-text-bodytext tw-mb-2");
		// The percent comes in from the caller rather than being computed here, so it can disagree
		// with the token counts; F0 rounds it, for example 37.6 shows as 38%.
		builder.AddContent (2, $"{label}: {CurrentContextTokens:N0} / {MaxContextTokens:N0} ({ContextUsagePercent:F0}%)");
		builder.CloseElement ();
	}
}
