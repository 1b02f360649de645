/*
 * Renders a full-screen modal that reports a run of enrichment blocks, with the whole tree built
 * by hand in BuildRenderTree. The parent owns all state and passes in the block list, the log
 * entries and the completion, error, warning and cancel flags, and Blazor re-renders the dialog
 * when those parameters change. The component itself only derives a completed count and a
 * percentage from Blocks. The header shows one status banner chosen from the flags. The body shows
 * a spinner until blocks exist, then a two-column grid of block rows and log entries. The footer
 * offers Close once complete, or Cancel while running. Clicks go through HandleClose or
 * HandleCancel, which log and then forward to the parent's callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Dataset
{
	/// <summary>
	/// Modal dialog that displays the progress of enrichment block execution.
	/// Shows a two-column layout with overall progress on the left and
	/// detailed execution log on the right.
	/// </summary>
	public class EnrichmentProgressDialog : ComponentBase
	{
		/// <summary>
		/// List of enrichment blocks with their progress status.
		/// </summary>
		[Parameter]
		public List<EnrichmentBlockProgressInfo> Blocks { get; set; } = new();

		/// <summary>
		/// List of log entries from the executed blocks.
		/// </summary>
		[Parameter]
		public List<EnrichmentLogEntry> LogEntries { get; set; } = new();

		/// <summary>
		/// Optional title override. Defaults to a localized title.
		/// </summary>
		[Parameter]
		public string? Title { get; set; }

		/// <summary>
		/// Optional subtitle text. Defaults to a localized subtitle.
		/// </summary>
		[Parameter]
		public string? Subtitle { get; set; }

		/// <summary>
		/// Whether the enrichment process has completed (all blocks done or cancelled).
		/// </summary>
		[Parameter]
		public bool IsComplete { get; set; }

		/// <summary>
		/// Whether any blocks had errors during execution.
		/// </summary>
		[Parameter]
		public bool HasErrors { get; set; }

		/// <summary>
		/// Whether any blocks had warnings during execution.
		/// </summary>
		[Parameter]
		public bool HasWarnings { get; set; }

		/// <summary>
		/// Whether the user can cancel the enrichment process.
		/// </summary>
		[Parameter]
		public bool CanCancel { get; set; }

		/// <summary>
		/// Total elapsed time in milliseconds for all blocks.
		/// </summary>
		[Parameter]
		public long TotalElapsedTime { get; set; }

		/// <summary>
		/// Callback invoked when the user clicks Close (after completion).
		/// </summary>
		[Parameter]
		public EventCallback OnClose { get; set; }

		/// <summary>
		/// Callback invoked when the user clicks Cancel (during execution).
		/// </summary>
		[Parameter]
		public EventCallback OnCancel { get; set; }

		/// <summary>
		/// Gets the number of completed blocks (done, warning, or error).
		/// </summary>
		private int CompletedCount => Blocks.Count(b =>
			b.Status == EnrichmentBlockStatus.Completed ||
			b.Status == EnrichmentBlockStatus.Warning ||
			b.Status == EnrichmentBlockStatus.Error);

		/// <summary>
		/// Gets the progress percentage (0-100).
		/// </summary>
		private int ProgressPercentage => Blocks.Count > 0
			? (int)(CompletedCount * 100d / Blocks.Count)
			: 0;

		/// <summary>
		/// Handles the close button click.
		/// </summary>
		private async Task HandleClose()
		{
			// The OnClose callback is awaited inside the try, so an exception from the parent's
			// handler is logged here and does not reach the renderer. If the parent never assigned
			// OnClose, InvokeAsync on the default EventCallback completes without doing anything.
			try
			{
				Logger.LogInformation("User closed enrichment progress dialog");
				await OnClose.InvokeAsync();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error handling close in {Component}", nameof(EnrichmentProgressDialog));
			}
		}

		/// <summary>
		/// Handles the cancel button click.
		/// </summary>
		private async Task HandleCancel()
		{
			// This handler is only reachable while IsComplete is false, because the Cancel button
			// is rendered only then. The browser also blocks the click when CanCancel is false,
			// since the button is disabled. Exceptions from the parent's OnCancel handler are
			// logged and swallowed, the same as in HandleClose.
			try
			{
				Logger.LogInformation("User cancelled enrichment from progress dialog");
				await OnCancel.InvokeAsync();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Error handling cancel in {Component}", nameof(EnrichmentProgressDialog));
			}
		}

		/// <summary>
		/// Gets the background class for a block row based on its status.
		/// </summary>
		private static string GetBlockBackgroundClass(EnrichmentBlockProgressInfo block)
		{
			// Chooses the row tint for each block. Running gets the primary tint and a highlighted
			// border, so the active block stands out. Pending, and any status not listed, falls
			// back to the plain card background.
			return block.Status switch
			{
				EnrichmentBlockStatus.Running => "tw-bg-primary/5 tw-border-primary/30",
				EnrichmentBlockStatus.Error => "tw-bg-red-50 tw-border-red-200",
				EnrichmentBlockStatus.Warning => "tw-bg-amber-50 tw-border-amber-200",
				EnrichmentBlockStatus.Completed => "tw-bg-green-50/50",
				_ => "tw-bg-cardbackground"
			};
		}

		/// <summary>
		/// Gets the CSS class for a log entry based on its status.
		/// </summary>
		private static string GetLogEntryClass(EnrichmentLogEntry entry)
		{
			// Statuses other than Error, Warning or Completed, such as Pending or Running, return
			// an empty string. Those entries then keep only the base classes that BuildRenderTree
			// prefixes.
			return entry.Status switch
			{
				EnrichmentBlockStatus.Error => "tw-border-l-4 tw-border-l-red-500 tw-bg-red-50/50",
				EnrichmentBlockStatus.Warning => "tw-border-l-4 tw-border-l-amber-500 tw-bg-amber-50/50",
				EnrichmentBlockStatus.Completed => "tw-border-l-4 tw-border-l-green-500",
				_ => ""
			};
		}

		/// <summary>
		/// Gets the status text for a log entry.
		/// </summary>
		private string GetLogStatusText(EnrichmentLogEntry entry)
		{
			// Labels come from the injected localizer. An unlisted status yields an empty label,
			// so the bracketed text rendered for it reads "[]".
			return entry.Status switch
			{
				EnrichmentBlockStatus.Error => L["Dataset.Enrichment.StatusError"],
				EnrichmentBlockStatus.Warning => L["Dataset.Enrichment.StatusWarning"],
				EnrichmentBlockStatus.Completed => L["Dataset.Enrichment.StatusOk"],
				_ => ""
			};
		}

		/// <summary>
		/// Gets the CSS class for the log status text.
		/// </summary>
		private static string GetLogStatusClass(EnrichmentLogEntry entry)
		{
			// The colour must stay in step with GetLogStatusText. Unlisted statuses fall back to
			// the normal body text colour.
			return entry.Status switch
			{
				EnrichmentBlockStatus.Error => "tw-text-red-600 tw-font-bold",
				EnrichmentBlockStatus.Warning => "tw-text-amber-600 tw-font-bold",
				EnrichmentBlockStatus.Completed => "tw-text-green-600",
				_ => "tw-text-bodytext"
			};
		}

		/// <summary>
		/// Formats milliseconds into a human-readable duration.
		/// </summary>
		private static string FormatDuration(long milliseconds)
		{
			// Uses three tiers: under one second as whole milliseconds, under one minute as
			// seconds, otherwise as minutes. Example: 850 gives "850ms", 12345 gives 12.345 s and
			// "12.3s", and 90000 gives 90 s, then 1.5 and "1.5min". Negative input lands in the
			// first tier, so -5 gives "-5ms". F1 formatting follows the current culture, so the
			// decimal separator may be a comma.
			if (milliseconds < 1000)
			{
				return $"{milliseconds}ms";
			}

			// Dividing by 1000.0 forces floating-point division, so fractions of a second survive
			// into the F1 output instead of being truncated.
			var seconds = milliseconds / 1000.0;
			if (seconds < 60)
			{
				return $"{seconds:F1}s";
			}

			var minutes = seconds / 60;
			return $"{minutes:F1}min";
		}

		/// <summary>
		/// Renders the dialog: header with status, body with block list and log, footer with actions.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are fixed per call site so the renderer's diff can match frames
			// between renders. They increase through the method, and gaps are allowed. Inside the
			// foreach loops, every item reuses its call site's numbers, which is the pattern the
			// renderer expects. This outer div is the dimmed full-viewport backdrop that centres
			// the panel opened next.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-z-50 tw-flex tw-items-center tw-justify-center tw-bg-black/50 tw-backdrop-blur-sm");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-bg-background tw-rounded-xl tw-shadow-2xl tw-w-full tw-max-w-6xl tw-mx-4 tw-overflow-hidden tw-border tw-border-cardborder");

			// Header
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-justify-between tw-px-6 tw-py-4 tw-border-b tw-border-cardborder tw-bg-cardbackground");
			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-gap-3");
			builder.AddMarkupContent(8, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-5 tw-h-5 tw-text-primary\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm6 13h-5v5h-2v-5h-5v-2h5v-5h2v5h5v2z\"></path></svg></div>");
			builder.OpenElement(9, "div");
			builder.OpenElement(10, "h2");
			builder.AddAttribute(11, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
			// Title and Subtitle fall back to localized text only when null. An empty string is
			// not null, so it renders a blank heading.
			builder.AddContent(12, Title ?? L["Dataset.Enrichment.RunningEnrichment"].Value);
			builder.CloseElement();
			builder.OpenElement(14, "p");
			builder.AddAttribute(15, "class", "tw-text-sm tw-text-bodytext");
			builder.AddContent(16, Subtitle ?? L["Dataset.Enrichment.ProcessingBlocks"].Value);
			builder.CloseElement();
			builder.CloseElement();
			// This closes the icon-and-title group. The status banner added next becomes the
			// header's second flex child, pushed to the right by justify-between.
			builder.CloseElement();

			// At most one banner is shown. Complete with no errors or warnings shows green.
			// Complete with warnings but no errors shows amber. Any error shows red, even before
			// completion, because that branch ignores IsComplete. While running without errors, no
			// banner appears, even if HasWarnings is already true.
			if (IsComplete && !HasErrors && !HasWarnings)
			{
				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "class", "tw-flex tw-items-center tw-gap-2 tw-text-green-600");
				builder.AddMarkupContent(19, "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-1.25 17.292l-4.5-4.364 1.857-1.858 2.643 2.506 5.643-5.784 1.857 1.857-7.5 7.643z\"></path></svg>");
				builder.OpenElement(20, "span");
				builder.AddAttribute(21, "class", "tw-font-medium");
				builder.AddContent(22, L["Dataset.Enrichment.Complete"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (IsComplete && HasWarnings && !HasErrors)
			{
				builder.OpenElement(23, "div");
				builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-gap-2 tw-text-amber-600");
				builder.AddMarkupContent(25, "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 5.177l8.631 15.823h-17.262l8.631-15.823zm0-4.177l-12 22h24l-12-22zm-1 9h2v6h-2v-6zm1 9.75c-.689 0-1.25-.56-1.25-1.25s.561-1.25 1.25-1.25 1.25.56 1.25 1.25-.561 1.25-1.25 1.25z\"></path></svg>");
				builder.OpenElement(26, "span");
				builder.AddAttribute(27, "class", "tw-font-medium");
				builder.AddContent(28, L["Dataset.Enrichment.CompletedWithWarnings"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (HasErrors)
			{
				builder.OpenElement(29, "div");
				builder.AddAttribute(30, "class", "tw-flex tw-items-center tw-gap-2 tw-text-red-600");
				builder.AddMarkupContent(31, "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-1 5h2v10h-2v-10zm1 14.25c-.69 0-1.25-.56-1.25-1.25s.56-1.25 1.25-1.25 1.25.56 1.25 1.25-.56 1.25-1.25 1.25z\"></path></svg>");
				builder.OpenElement(32, "span");
				builder.AddAttribute(33, "class", "tw-font-medium");
				builder.AddContent(34, L["Dataset.Enrichment.CompletedWithErrors"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			// Closes the header row.
			builder.CloseElement();

			// Body
			builder.OpenElement(36, "div");
			// The fixed 65vh height bounds the grid, so each column's overflow-y-auto scrolls
			// independently instead of growing the dialog.
			builder.AddAttribute(37, "class", "tw-h-[65vh] tw-overflow-hidden");
			// With no blocks, only a loading spinner is shown. Any log entries already supplied
			// stay hidden until Blocks has at least one item.
			if (Blocks.Count == 0)
			{
				builder.OpenElement(38, "div");
				builder.AddAttribute(39, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full");
				builder.AddMarkupContent(40, "<div class=\"tw-w-12 tw-h-12 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full tw-animate-spin tw-mb-4\"></div>");
				builder.OpenElement(41, "p");
				builder.AddAttribute(42, "class", "tw-text-bodytext");
				builder.AddContent(43, L["Dataset.Enrichment.LoadingBlocks"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(44, "div");
				// The two columns are split 35/65 between the block list and the execution log.
				builder.AddAttribute(45, "class", "tw-grid tw-grid-cols-[35%_65%] tw-h-full");

				// Left column: overall progress and block list
				builder.OpenElement(46, "div");
				builder.AddAttribute(47, "class", "tw-border-r tw-border-cardborder tw-overflow-y-auto tw-p-4");
				builder.OpenElement(48, "div");
				builder.AddAttribute(49, "class", "tw-mb-4");
				builder.OpenElement(50, "div");
				builder.AddAttribute(51, "class", "tw-flex tw-justify-between tw-text-sm tw-mb-2");
				builder.OpenElement(52, "span");
				builder.AddAttribute(53, "class", "tw-text-bodytext");
				builder.AddContent(54, L["Dataset.Enrichment.Progress"].Value);
				builder.CloseElement();
				builder.OpenElement(56, "span");
				builder.AddAttribute(57, "class", "tw-font-medium tw-text-headertext");
				// CompletedCount treats Warning and Error as finished as well as Completed.
				// Example: with six blocks of which three are Completed, one is Warning and one is
				// Running, this shows "4 / 6".
				builder.AddContent(58, CompletedCount);
				builder.AddContent(59, " / ");
				builder.AddContent(60, Blocks.Count);
				builder.CloseElement();
				builder.CloseElement();
				builder.OpenElement(62, "div");
				builder.AddAttribute(63, "class", "tw-h-2 tw-bg-gray-200 tw-rounded-full tw-overflow-hidden");
				builder.OpenElement(64, "div");
				builder.AddAttribute(65, "class", "tw-h-full tw-bg-primary tw-transition-all tw-duration-300 tw-rounded-full");
				// ProgressPercentage recounts Blocks and truncates toward zero. In the six-block
				// example, 4 * 100 / 6 is about 66.67, so the bar width becomes "width: 66%". An
				// empty list would give 0, though that branch is unreachable here.
				builder.AddAttribute(66, "style", $"width: {ProgressPercentage}%");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(68, "div");
				builder.AddAttribute(69, "class", "tw-space-y-2");
				// One row is rendered per block, in the order of the parent's list.
				foreach (var block in Blocks)
				{
					builder.OpenElement(70, "div");
					builder.AddAttribute(71, "class", "tw-flex tw-items-center tw-gap-2 tw-p-2 tw-rounded-lg tw-border tw-border-cardborder " + GetBlockBackgroundClass(block));
					builder.OpenElement(72, "div");
					builder.AddAttribute(73, "class", "tw-flex-shrink-0 tw-w-6 tw-h-6");
					// The icon depends on status. Pending shows BlockIndex + 1, so a zero-based
					// index of 0 displays as "1". A status outside the five handled here leaves
					// the fixed-size icon box empty.
					if (block.Status == EnrichmentBlockStatus.Pending)
					{
						builder.OpenElement(74, "div");
						builder.AddAttribute(75, "class", "tw-w-6 tw-h-6 tw-rounded-full tw-border-2 tw-border-gray-300 tw-flex tw-items-center tw-justify-center");
						builder.OpenElement(76, "span");
						builder.AddAttribute(77, "class", "tw-text-xs tw-text-gray-400");
						builder.AddContent(78, block.BlockIndex + 1);
						builder.CloseElement();
						builder.CloseElement();
					}
					else if (block.Status == EnrichmentBlockStatus.Running)
					{
						builder.AddMarkupContent(79, "<div class=\"tw-w-6 tw-h-6 tw-border-2 tw-border-primary tw-border-t-transparent tw-rounded-full tw-animate-spin\"></div>");
					}
					else if (block.Status == EnrichmentBlockStatus.Completed)
					{
						builder.AddMarkupContent(80, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-bg-green-500 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-3.5 tw-h-3.5 tw-text-white\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"3\" d=\"M5 13l4 4L19 7\"></path></svg></div>");
					}
					else if (block.Status == EnrichmentBlockStatus.Warning)
					{
						builder.AddMarkupContent(81, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-bg-amber-500 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-3.5 tw-h-3.5 tw-text-white\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 2L1 21h22L12 2zm0 3.83L19.53 19H4.47L12 5.83zM11 10v4h2v-4h-2zm0 6v2h2v-2h-2z\"></path></svg></div>");
					}
					else if (block.Status == EnrichmentBlockStatus.Error)
					{
						builder.AddMarkupContent(82, "<div class=\"tw-w-6 tw-h-6 tw-rounded-full tw-bg-red-500 tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-3.5 tw-h-3.5 tw-text-white\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"3\" d=\"M6 18L18 6M6 6l12 12\"></path></svg></div>");
					}
					// Closes the icon box. This must happen after the status branches, because
					// they only add its content.
					builder.CloseElement();

					builder.OpenElement(84, "div");
					builder.AddAttribute(85, "class", "tw-flex-grow tw-min-w-0");
					builder.OpenElement(86, "div");
					builder.AddAttribute(87, "class", "tw-flex tw-items-center tw-gap-1");
					builder.OpenElement(88, "span");
					builder.AddAttribute(89, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
					builder.AddContent(90, block.BlockName);
					builder.CloseElement();
					if (block.Status == EnrichmentBlockStatus.Running)
					{
						// The pulsing ellipsis appears only beside the name of a running block.
						builder.AddMarkupContent(91, "<span class=\"tw-text-xs tw-text-primary tw-animate-pulse\">...</span>");
					}
					builder.CloseElement();
					// These are the same three statuses that CompletedCount counts. Keep the two
					// in sync, or a row could show a duration while not being counted as done.
					var isFinished = block.Status == EnrichmentBlockStatus.Completed ||
						block.Status == EnrichmentBlockStatus.Warning ||
						block.Status == EnrichmentBlockStatus.Error;
					// A duration appears only for finished blocks with a positive elapsed time, so
					// 0 ms is hidden in the row. The log column below formats every entry's time
					// unconditionally, so the same block can show "0ms" there.
					if (isFinished && block.ElapsedMilliseconds > 0)
					{
						builder.OpenElement(92, "span");
						builder.AddAttribute(93, "class", "tw-text-xs tw-text-bodytext");
						builder.AddContent(94, FormatDuration(block.ElapsedMilliseconds));
						builder.CloseElement();
					}
					// The first close ends the name-and-duration column; the second ends the block
					// row opened at the top of the loop.
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				// Right column: execution log
				builder.OpenElement(96, "div");
				builder.AddAttribute(97, "class", "tw-overflow-y-auto tw-p-4 tw-bg-slate-50 dark:tw-bg-slate-900");
				builder.OpenElement(98, "div");
				builder.AddAttribute(99, "class", "tw-text-sm tw-font-medium tw-text-bodytext tw-mb-3 tw-uppercase tw-tracking-wide");
				builder.AddContent(100, L["Dataset.Enrichment.ExecutionLog"].Value);
				builder.CloseElement();
				// A placeholder stands in until the parent supplies the first log entry.
				if (LogEntries.Count == 0)
				{
					builder.OpenElement(101, "div");
					builder.AddAttribute(102, "class", "tw-text-bodytext tw-text-sm tw-italic");
					builder.AddContent(103, L["Dataset.Enrichment.WaitingForBlocks"].Value);
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(104, "div");
					builder.AddAttribute(105, "class", "tw-space-y-3 tw-font-mono tw-text-sm");
					// Entries render in list order, so the parent decides their order. Error,
					// warning and output boxes are independent: an entry can show any combination,
					// always in that order.
					foreach (var entry in LogEntries)
					{
						builder.OpenElement(106, "div");
						builder.AddAttribute(107, "class", "tw-p-3 tw-rounded-lg tw-bg-background " + GetLogEntryClass(entry));
						builder.OpenElement(108, "div");
						builder.AddAttribute(109, "class", "tw-flex tw-items-center tw-justify-between tw-mb-1");
						builder.OpenElement(110, "span");
						builder.AddAttribute(111, "class", "tw-font-semibold tw-text-headertext");
						builder.AddContent(112, entry.BlockName);
						builder.CloseElement();
						builder.OpenElement(114, "div");
						builder.AddAttribute(115, "class", "tw-flex tw-items-center tw-gap-2");
						builder.OpenElement(116, "span");
						// The status class and label are looked up separately. Both must handle
						// the same statuses to stay consistent.
						builder.AddAttribute(117, "class", GetLogStatusClass(entry));
						builder.AddContent(118, "[");
						builder.AddContent(119, GetLogStatusText(entry));
						builder.AddContent(120, "]");
						builder.CloseElement();
						builder.OpenElement(122, "span");
						builder.AddAttribute(123, "class", "tw-text-bodytext");
						builder.AddContent(124, FormatDuration(entry.ElapsedMilliseconds));
						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();

						// Null and empty messages are both skipped, so no empty red box appears.
						if (!string.IsNullOrEmpty(entry.ErrorMessage))
						{
							builder.OpenElement(125, "div");
							builder.AddAttribute(126, "class", "tw-mt-2 tw-p-2 tw-bg-red-100 tw-rounded tw-text-red-700 tw-text-xs tw-whitespace-pre-wrap tw-break-words");
							builder.AddContent(127, entry.ErrorMessage);
							builder.CloseElement();
						}
						if (!string.IsNullOrEmpty(entry.WarningText))
						{
							builder.OpenElement(128, "div");
							builder.AddAttribute(129, "class", "tw-mt-2 tw-p-2 tw-bg-amber-100 tw-rounded tw-text-amber-700 tw-text-xs tw-whitespace-pre-wrap tw-break-words");
							builder.AddContent(130, entry.WarningText);
							builder.CloseElement();
						}
						if (!string.IsNullOrEmpty(entry.OutputText))
						{
							builder.OpenElement(131, "div");
							// Unlike the error and warning boxes, output is capped at max-h-32
							// with its own scrollbar, so a long output cannot push other entries
							// far down the log.
							builder.AddAttribute(132, "class", "tw-mt-2 tw-p-2 tw-bg-gray-100 tw-rounded tw-text-gray-700 tw-text-xs tw-whitespace-pre-wrap tw-break-words tw-max-h-32 tw-overflow-y-auto");
							builder.AddContent(133, entry.OutputText);
							builder.CloseElement();
						}
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			// Footer
			builder.OpenElement(135, "div");
			builder.AddAttribute(136, "class", "tw-flex tw-items-center tw-justify-between tw-px-6 tw-py-4 tw-border-t tw-border-cardborder tw-bg-cardbackground");
			builder.OpenElement(137, "div");
			builder.AddAttribute(138, "class", "tw-text-sm tw-text-bodytext");
			// Total time is shown only when positive. The formatted duration is passed as an
			// argument to the localized TotalTime string.
			if (TotalElapsedTime > 0)
			{
				builder.OpenElement(139, "span");
				builder.AddContent(140, L["Dataset.Enrichment.TotalTime", FormatDuration(TotalElapsedTime)].Value);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.OpenElement(142, "div");
			builder.AddAttribute(143, "class", "tw-flex tw-gap-3");
			// IsComplete alone chooses the button. Errors or warnings do not change which button
			// appears.
			if (IsComplete)
			{
				builder.OpenElement(144, "button");
				builder.AddAttribute(145, "type", "button");
				// Passing this as the receiver makes Blazor re-render the dialog after HandleClose
				// finishes.
				builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
				builder.AddAttribute(147, "class", "tw-px-6 tw-py-2 tw-rounded-lg tw-bg-primary tw-text-white tw-font-medium hover:tw-bg-primary/90 tw-transition-colors");
				builder.AddContent(148, L["Action.Close"].Value);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(149, "button");
				builder.AddAttribute(150, "type", "button");
				builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
				// Blazor omits a boolean attribute whose value is false, so the button is enabled
				// exactly when CanCancel is true.
				builder.AddAttribute(152, "disabled", !CanCancel);
				builder.AddAttribute(153, "class", "tw-px-6 tw-py-2 tw-rounded-lg tw-border tw-border-red-500 tw-text-red-500 tw-font-medium hover:tw-bg-red-500/10 tw-transition-colors disabled:tw-opacity-50 disabled:tw-cursor-not-allowed");
				builder.AddContent(154, L["Action.Cancel"].Value);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// The logger is used only by the two click handlers.
		/// </summary>
		[Inject]
		ILogger<EnrichmentProgressDialog> Logger { get; set; } = null!;
		/// <summary>
		/// Every visible string comes from this localizer, looked up by resource key. A key with a
		/// format argument, such as TotalTime, receives its values through the indexer.
		/// </summary>
		[Inject] public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }
	}
}
