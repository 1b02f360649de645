/*
 * Shows one investigation in a modal dialog with three tabs: general fields and counts, a table of
 * its notebooks, and the combined base knowledge text with copy and save buttons. BuildRenderTree
 * hands header, body and footer fragments to SuperDialog, and small helpers each open a region so
 * they can number their own sequences from zero. After the first render with an investigation set,
 * notebooks not yet executed are handed to ExecutionQueue and the component polls until they
 * report executed. While that wait runs, IsExecutingNotebooks switches the notebook and base
 * knowledge tabs to a spinner. Dispose cancels the wait through the shared cancellation token
 * source, and closing only raises OnClose for the parent to act on.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Components.Tabs;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace valdetor.Studio.Shared.Components.Investigation
{
    /// <summary>
    /// Modal dialog component for displaying comprehensive investigation information including metadata, statistics, and notebook status.
    /// Provides a detailed overview of investigation details with tabs for general info, notebooks and base knowledge.
    /// </summary>
    public class InvestigationInformationDialog : ComponentBase, IDisposable
    {
        /// <summary>
        /// Card styles shared by the layout helpers: RenderCardPair puts the gray card on the left
        /// and the white card on the right, and the statistics section also uses the gray card.
        /// </summary>
        private const string GrayCardClass = "tw-bg-gray-50 tw-p-4 tw-rounded-lg";
        private const string WhiteCardClass = "tw-bg-white tw-p-4 tw-rounded-lg tw-border tw-border-gray-200";
        /// <summary>
        /// A fixed 180px label column and a flexible value column. RenderField emits two sibling
        /// divs per call, so each field fills exactly one row of this grid.
        /// </summary>
        private const string FieldGridClass = "tw-grid tw-grid-cols-[180px_1fr] tw-gap-x-4 tw-gap-y-2 tw-text-sm";
        /// <summary>
        /// Used both by RenderHeaderCell and by the inline markup for the "#" column, so a change
        /// here restyles every header cell.
        /// </summary>
        private const string HeaderCellClass = "tw-px-4 tw-py-3 tw-text-left tw-font-semibold tw-text-gray-700";
        private const string ActionButtonClass = "tw-inline-flex tw-items-center tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-rounded tw-transition-colors tw-duration-200";
        /// <summary>
        /// Raw markup inserted through AddMarkupContent by RenderExecutingNotice; it is not
        /// escaped, so it must stay literal HTML.
        /// </summary>
        private const string SpinnerMarkup = "<div class=\"tw-animate-spin tw-rounded-full tw-h-12 tw-w-12 tw-border-b-2 tw-border-blue-600 tw-mx-auto tw-mb-4\"></div>";

        /// <summary>
        /// The investigation to display information for.
        /// </summary>
        [Parameter]
        public ValdetorInvestigation Investigation { get; set; }

        /// <summary>
        /// Callback invoked when the dialog is closed.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Every visible label goes through this localizer by key. GetBaseKnowledgeText also uses
        /// the indexer overload that takes format arguments.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Set to true only inside EnsureNotebooksExecuted while it waits. The notebook tab and the
        /// base knowledge tab render a spinner while it is true, and GetBaseKnowledgeText returns
        /// empty text while it is true.
        /// </summary>
        private bool IsExecutingNotebooks { get; set; } = false;

        /// <summary>
        /// Owned by this component and cancelled in Dispose. Its token is checked in the polling
        /// loop condition and also aborts a pending Task.Delay with OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();

        /// <summary>
        /// Cancels the token so a polling loop still running after the dialog leaves the page stops
        /// at its next check or delay.
        /// </summary>
        public void Dispose()
        {
            _disposeCts.Cancel();
        }

        /// <summary>
        /// IsDialogShown is always true, so the parent controls visibility by including or removing
        /// this component. The built-in close button is hidden and the footer renders its own Close
        /// button instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddAttribute(1, "IsDialogShown", true);
            builder.AddAttribute(2, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
            builder.AddAttribute(3, "HideCloseButton", true);
            builder.AddAttribute(4, "MaxWidth", "90vw");
            builder.AddAttribute(5, "MaxHeight", "85vh");
            // Each fragment wraps a private method and is invoked again on every render, so the
            // header, body and footer always read the current Investigation and
            // IsExecutingNotebooks.
            builder.AddAttribute(6, "Header", new RenderFragment(RenderHeader));
            builder.AddAttribute(7, "Body", new RenderFragment(RenderBody));
            builder.AddAttribute(8, "Footer", new RenderFragment(RenderFooter));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once, after the dialog is first on screen with IsExecutingNotebooks still false.
        /// EnsureNotebooksExecuted then flips the flag and re-renders. An Investigation supplied
        /// only after the first render never triggers execution.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && Investigation != null)
            {
                // Execute notebooks that haven't been executed yet (wait for completion)
                await EnsureNotebooksExecuted();
            }
        }

        /// <summary>
        /// Used both by the dialog's OnCloseDialog and by the footer button. It only invokes the
        /// parent's OnClose with an empty argument and does not hide anything itself.
        /// </summary>
        private Task CloseDialog()
        {
            return OnClose.InvokeAsync(EventCallback.Empty);
        }

        /// <summary>
        /// Icon plus the localized title, laid out in one horizontal row.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(2, "<i class=\"fas fa-info-circle tw-text-3xl\" style=\"color: #5B6BD9;\"></i>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
            builder.AddContent(5, L["Investigation.Info.InvestigationInformation"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A fixed viewport-relative box. A null Investigation shows a message instead of the tabs.
        /// The two branches use distinct sequence numbers, so the diff treats them as different
        /// content.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-overflow-hidden");
            builder.AddAttribute(2, "style", "width: 85vw; max-width: 1400px; height: 75vh; max-height: 800px;");
            if (Investigation == null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-p-8 tw-text-center tw-text-gray-500");
                builder.AddContent(5, L["Investigation.Info.NoDataAvailable"].Value);
                builder.CloseElement();
            }
            else
            {
                // The three tabs are passed as the container's child content rather than built
                // here.
                builder.OpenComponent<TabbedContainer>(6);
                builder.AddAttribute(7, "ChildContent", new RenderFragment(RenderTabs));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// The tabs appear in a fixed order: general, notebooks, base knowledge. Each body is a
        /// fragment, so its content is built only when the container renders that tab.
        /// </summary>
        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TabbedContainerTab>(0);
            builder.AddAttribute(1, "DisplayName", L["Investigation.Info.GeneralInformation"].Value);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(RenderGeneralTab));
            builder.CloseComponent();

            builder.OpenComponent<TabbedContainerTab>(3);
            builder.AddAttribute(4, "DisplayName", L["Investigation.Info.Notebooks"].Value);
            builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderNotebooksTab));
            builder.CloseComponent();

            builder.OpenComponent<TabbedContainerTab>(6);
            builder.AddAttribute(7, "DisplayName", L["Investigation.Info.BaseKnowledge"].Value);
            builder.AddAttribute(8, "ChildContent", new RenderFragment(RenderBaseKnowledgeTab));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reached only through RenderBody's non-null branch, so the lambdas below read
        /// Investigation without null checks.
        /// </summary>
        private void RenderGeneralTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-6 tw-overflow-y-auto");
            RenderTabTitle(builder, 2, "Investigation.Info.GeneralInformation");

            // Investigation details
            RenderSection(builder, 3, "Investigation.Info.InvestigationDetails", section => RenderCardPair(section, 0,
                left =>
                {
                    // A missing name or description falls back to localized text. The id is shown
                    // in small monospace through the optional valueClass argument.
                    RenderField(left, 0, "Investigation.Info.Name", Investigation.Name ?? L["Label.NotApplicable"].Value);
                    RenderField(left, 1, "Investigation.Info.Description", Investigation.Description ?? L["Investigation.Info.NoDescription"].Value);
                    RenderField(left, 2, "Investigation.Info.InvestigationID", Investigation.InvestigationId, "tw-text-gray-900 tw-font-mono tw-text-xs");
                },
                right =>
                {
                    // Only two outcomes: the "Active" label when OutCaseView is set, otherwise the
                    // not-applicable label.
                    RenderField(right, 0, "Investigation.Info.InvestigationType",
                        Investigation.OutCaseView != null ? L["Investigation.Info.Active"].Value : L["Label.NotApplicable"].Value);
                }));

            // Change tracking
            RenderSection(builder, 4, "Investigation.Info.ChangeTracking", section => RenderCardPair(section, 0,
                left =>
                {
                    // Dates go through GetFormattedDate. A missing creator shows the "System"
                    // label, but a missing modifier shows not applicable.
                    RenderField(left, 0, "Investigation.Info.Created", GetFormattedDate(Investigation.DateCreated));
                    RenderField(left, 1, "Investigation.Info.CreatedBy", Investigation.CreatedByUserDisplayName ?? L["Investigation.Info.System"].Value);
                },
                right =>
                {
                    RenderField(right, 0, "Investigation.Info.LastModified", GetFormattedDate(Investigation.DateModified));
                    RenderField(right, 1, "Investigation.Info.ModifiedBy", Investigation.ModifiedByUserDisplayName ?? L["Label.NotApplicable"].Value);
                }));

            // Statistics
            RenderSection(builder, 5, "Investigation.Info.Statistics", section => RenderCard(section, 0, GrayCardClass,
                "tw-grid tw-grid-cols-2 tw-gap-x-4 tw-gap-y-2 tw-text-sm",
                fields =>
                {
                    // Both counters return 0 on missing data or on an exception, so this section
                    // always renders numbers.
                    RenderField(fields, 0, "Investigation.Info.NumberOfAnalyses", GetTotalAnalysesCount());
                    RenderField(fields, 1, "Investigation.Info.MainNotebookBlocks", GetMainNotebookBlockCount());
                }));

            builder.CloseElement();
        }

        /// <summary>
        /// The states are checked in priority order: spinner while executing, then the table if any
        /// notebooks exist, otherwise an empty-state message. The table stays hidden during
        /// execution even when notebooks exist.
        /// </summary>
        private void RenderNotebooksTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-6 tw-overflow-y-auto");
            RenderTabTitle(builder, 2, "Investigation.Info.Notebooks");
            if (IsExecutingNotebooks)
            {
                RenderExecutingNotice(builder, 3,
                    "tw-bg-gray-50 tw-rounded-lg tw-p-6 tw-border tw-border-gray-200 tw-flex tw-items-center tw-justify-center",
                    "min-height: 200px;");
            }
            else if (Investigation?.NotebookList != null && Investigation.NotebookList.Any())
            {
                RenderNotebookTable(builder, 4);
            }
            else
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-6 tw-border tw-border-gray-200");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-text-center tw-py-4");
                builder.AddMarkupContent(9, "<i class=\"fas fa-book tw-text-4xl tw-text-gray-400 tw-mb-3\"></i>");
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "tw-text-sm tw-text-gray-500");
                builder.AddContent(12, L["Investigation.Info.NoNotebooksAvailable"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Wrapped in a region at the caller's sequence so the numbering inside restarts at 0. The
        /// row loop reuses sequences 14 to 46 for every row, which Blazor's diff handles by
        /// position.
        /// </summary>
        private void RenderNotebookTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-overflow-hidden");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "tw-w-full tw-text-sm");

            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "class", "tw-bg-gray-100 tw-border-b tw-border-gray-200");
            builder.OpenElement(6, "tr");
            // The "#" header is not localized and is written as inline markup using the same
            // header cell class.
            builder.AddMarkupContent(7, "<th class=\"" + HeaderCellClass + "\" style=\"width: 5%;\">#</th>");
            RenderHeaderCell(builder, 8, "Investigation.Info.NotebookTitle", "width: 35%;");
            RenderHeaderCell(builder, 9, "Investigation.Info.ExecutionTime", "width: 15%;");
            RenderHeaderCell(builder, 10, "Investigation.Info.Status", "width: 15%;");
            RenderHeaderCell(builder, 11, "Investigation.Info.BaseKnowledgeWordCount", "width: 15%;");
            RenderHeaderCell(builder, 12, "Investigation.Info.NotebookID", "width: 15%;");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "tbody");
            // A 1-based display counter, incremented after each row. Rows for notebooks skipped by
            // GetNotebookInfoList are never emitted, so the numbers stay contiguous.
            var rowNumber = 1;
            // The list is rebuilt on every render of this tab, including a GenerateBaseKnowledge
            // call for each executed notebook.
            foreach (var notebook in GetNotebookInfoList())
            {
                builder.OpenElement(14, "tr");
                builder.AddAttribute(15, "class", "tw-border-b tw-border-gray-100 hover:tw-bg-gray-50");

                builder.OpenElement(16, "td");
                builder.AddAttribute(17, "class", "tw-px-4 tw-py-3 tw-text-gray-700");
                builder.AddContent(18, rowNumber);
                builder.CloseElement();

                builder.OpenElement(19, "td");
                builder.AddAttribute(20, "class", "tw-px-4 tw-py-3");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-text-blue-600 tw-font-medium");
                builder.AddContent(23, notebook.Name);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(24, "td");
                builder.AddAttribute(25, "class", "tw-px-4 tw-py-3 tw-text-orange-600 tw-font-medium");
                builder.AddContent(26, notebook.ExecutionTime);
                builder.CloseElement();

                builder.OpenElement(27, "td");
                builder.AddAttribute(28, "class", "tw-px-4 tw-py-3");
                // Two badge variants only: a check with the OK label for executed notebooks, a
                // clock with the not-executed label for the rest.
                if (notebook.IsExecuted)
                {
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-1 tw-rounded-full tw-text-xs tw-font-medium tw-bg-green-100 tw-text-green-800");
                    builder.AddMarkupContent(31, "<i class=\"fas fa-check-circle tw-mr-1\"></i> ");
                    builder.AddContent(32, L["Investigation.Info.StatusOK"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "tw-inline-flex tw-items-center tw-px-2 tw-py-1 tw-rounded-full tw-text-xs tw-font-medium tw-bg-gray-100 tw-text-gray-600");
                    builder.AddMarkupContent(35, "<i class=\"fas fa-clock tw-mr-1\"></i> ");
                    builder.AddContent(36, L["Investigation.Info.NotExecuted"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(37, "td");
                builder.AddAttribute(38, "class", "tw-px-4 tw-py-3 tw-text-gray-700");
                builder.AddContent(39, notebook.BaseKnowledgeWordCount);
                builder.CloseElement();

                builder.OpenElement(40, "td");
                builder.AddAttribute(41, "class", "tw-px-4 tw-py-3");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "tw-text-xs tw-font-mono tw-text-gray-500");
                // The title holds the full id for hover, while the cell text shows only the first
                // eight characters plus "...". Guid.ToString() gives the 36-character hyphenated
                // form, so the substring always has eight characters to take.
                builder.AddAttribute(44, "title", notebook.NotebookId.ToString());
                builder.AddContent(45, notebook.NotebookId.ToString().Substring(0, 8));
                builder.AddContent(46, "...");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                rowNumber++;
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Non-empty text also covers the localized error message from GetBaseKnowledgeText, so a
        /// failure appears in the textarea with working copy and save buttons.
        /// </summary>
        private void RenderBaseKnowledgeTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-overflow-hidden tw-h-full tw-p-3");
            // Computed before the state check. While executing it is already empty, and the
            // spinner branch wins regardless.
            var baseKnowledgeText = GetBaseKnowledgeText();
            if (IsExecutingNotebooks)
            {
                RenderExecutingNotice(builder, 2,
                    "tw-bg-gray-50 tw-rounded-lg tw-p-6 tw-border tw-border-gray-200 tw-flex-1 tw-flex tw-items-center tw-justify-center",
                    null);
            }
            else if (!string.IsNullOrEmpty(baseKnowledgeText))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-6 tw-border tw-border-gray-200 tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-flex tw-justify-between tw-items-center tw-mb-4");
                builder.OpenElement(7, "h3");
                builder.AddAttribute(8, "class", "tw-text-lg tw-font-semibold tw-text-gray-900");
                builder.AddContent(9, L["Investigation.Info.BaseKnowledgeContent"].Value);
                builder.CloseElement();
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-space-x-2");
                // The copy lambda captures the text from this render. The save button calls
                // SaveBaseKnowledgeToFile, which recomputes the text when clicked.
                RenderActionButton(builder, 12,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(baseKnowledgeText)),
                    "Investigation.Info.CopyToClipboard", "fas fa-copy tw-mr-2", "Action.Copy");
                RenderActionButton(builder, 13,
                    EventCallback.Factory.Create<MouseEventArgs>(this, SaveBaseKnowledgeToFile),
                    "Investigation.Info.SaveAsTextFile", "fas fa-download tw-mr-2", "Action.Save");
                builder.CloseElement();
                builder.CloseElement();
                // A read-only textarea whose content is the text itself, so the user can scroll
                // and select it but not edit it.
                builder.OpenElement(14, "textarea");
                builder.AddAttribute(15, "readonly");
                builder.AddAttribute(16, "class", "tw-w-full tw-flex-1 tw-p-4 tw-text-sm tw-font-mono tw-text-gray-900 tw-bg-white tw-border tw-border-gray-300 tw-rounded-lg tw-resize-none tw-overflow-y-auto focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-blue-500");
                builder.AddAttribute(17, "style", "min-height: 400px;");
                builder.AddContent(18, baseKnowledgeText);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Shown when nothing is executing and the text is empty, for example when
                // NotebookList is null.
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-6 tw-border tw-border-gray-200 tw-flex-1 tw-flex tw-items-center tw-justify-center");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-text-center tw-py-4");
                builder.AddMarkupContent(23, "<i class=\"fas fa-brain tw-text-4xl tw-text-gray-400 tw-mb-3\"></i>");
                builder.OpenElement(24, "p");
                builder.AddAttribute(25, "class", "tw-text-sm tw-text-gray-500 tw-mb-2");
                builder.AddContent(26, L["Investigation.Info.NoBaseKnowledgeAvailable"].Value);
                builder.CloseElement();
                builder.OpenElement(27, "p");
                builder.AddAttribute(28, "class", "tw-text-xs tw-text-gray-400");
                builder.AddContent(29, L["Investigation.Info.BaseKnowledgeGeneratedWhenExecuted"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// The footer's only control is a Close button wired to the same CloseDialog as the dialog
        /// itself, with the default ButtonStyle value.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-px-6 tw-pb-4");
            builder.OpenComponent<SuperButton>(2);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddAttribute(4, "ButtonStyle", default(ButtonStyle));
            builder.AddAttribute(5, "ButtonClassColor", "primary");
            builder.AddAttribute(6, "ChildContent", new RenderFragment(content => content.AddContent(0, L["Action.Close"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Like the other helpers below, it opens a region at the caller's sequence so its inner
        /// sequence numbers start at 0 without clashing with the caller's.
        /// </summary>
        private void RenderTabTitle(RenderTreeBuilder builder, int sequence, string titleKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "h3");
            builder.AddAttribute(1, "class", "tw-text-xl tw-font-semibold tw-mb-4 tw-text-gray-900");
            builder.AddContent(2, L[titleKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// An h4 title followed by whatever the content fragment renders. In the general tab that
        /// content is a card pair or a single card.
        /// </summary>
        private void RenderSection(RenderTreeBuilder builder, int sequence, string titleKey, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-mb-6");
            builder.OpenElement(2, "h4");
            builder.AddAttribute(3, "class", "tw-text-sm tw-font-semibold tw-text-gray-700 tw-mb-3");
            builder.AddContent(4, L[titleKey].Value);
            builder.CloseElement();
            builder.AddContent(5, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A two-column grid: left fields in the gray card, right fields in the white card, both
        /// using the label/value field grid.
        /// </summary>
        private void RenderCardPair(RenderTreeBuilder builder, int sequence, RenderFragment leftFields, RenderFragment rightFields)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-2 tw-gap-4");
            RenderCard(builder, 2, GrayCardClass, FieldGridClass, leftFields);
            RenderCard(builder, 3, WhiteCardClass, FieldGridClass, rightFields);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// An outer div carries the card style and an inner div carries the grid, so the fields
        /// passed in become cells of that grid.
        /// </summary>
        private void RenderCard(RenderTreeBuilder builder, int sequence, string cardClass, string gridClass, RenderFragment fields)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cardClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", gridClass);
            builder.AddContent(4, fields);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits a label div and a value div with no wrapper, so they fill consecutive cells of the
        /// parent grid. The value is an object, so the int counters are rendered as text.
        /// </summary>
        private void RenderField(RenderTreeBuilder builder, int sequence, string labelKey, object value, string valueClass = "tw-text-gray-900")
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-medium tw-text-gray-600");
            builder.AddContent(2, L[labelKey].Value);
            builder.AddContent(3, ":");
            builder.CloseElement();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", valueClass);
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Applies the shared header cell class and a width style given by the caller, such as
        /// "width: 35%;".
        /// </summary>
        private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string titleKey, string style)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "class", HeaderCellClass);
            builder.AddAttribute(2, "style", style);
            builder.AddContent(3, L[titleKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The style is optional, and null omits the attribute. The notebooks tab passes a minimum
        /// height, while the base knowledge tab passes null and relies on flex-1 to fill its
        /// height.
        /// </summary>
        private void RenderExecutingNotice(RenderTreeBuilder builder, int sequence, string containerClass, string style)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", containerClass);
            if (style != null)
            {
                builder.AddAttribute(2, "style", style);
            }
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-text-center tw-py-4");
            builder.AddMarkupContent(5, SpinnerMarkup);
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "tw-text-sm tw-text-gray-700 tw-mb-2");
            builder.AddContent(8, L["Investigation.Info.ExecutingNotebooks"].Value);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-xs tw-text-gray-500");
            builder.AddContent(11, L["Investigation.Info.PleaseWaitExecuting"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The hover colours come from inline onmouseover and onmouseout strings rendered as plain
        /// HTML attributes, not Blazor handlers. Only onclick goes through the EventCallback.
        /// </summary>
        private void RenderActionButton(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick, string titleKey, string iconClass, string textKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "onclick", onClick);
            builder.AddAttribute(2, "class", ActionButtonClass);
            builder.AddAttribute(3, "style", "color: #5B6BD9; background-color: #E6E8F7; border: 1px solid #5B6BD9;");
            builder.AddAttribute(4, "onmouseover", "this.style.backgroundColor='#5B6BD9'; this.style.color='white';");
            builder.AddAttribute(5, "onmouseout", "this.style.backgroundColor='#E6E8F7'; this.style.color='#5B6BD9';");
            builder.AddAttribute(6, "title", L[titleKey].Value);
            builder.AddMarkupContent(7, "<i class=\"" + iconClass + "\"></i>");
            builder.AddContent(8, L[textKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Executes any notebooks that haven't been executed yet and waits for completion.
        /// </summary>
        private async Task EnsureNotebooksExecuted()
        {
            // Takes a snapshot of the unexecuted notebooks at the start, so notebooks added to the
            // list later are not waited on. With none pending, the flag never changes and no extra
            // render happens.
            try
            {
                if (Investigation?.NotebookList == null)
                    return;

                var notExecutedNotebooks = Investigation.NotebookList
                    .Where(n => !n.IsExecuted)
                    .ToList();

                if (notExecutedNotebooks.Any())
                {
                    // Set executing state
                    IsExecutingNotebooks = true;
                    // Re-renders to show the spinner before anything is queued. InvokeAsync keeps
                    // the call on the renderer's context.
                    await InvokeAsync(StateHasChanged);

                    // Add notebooks to execution queue
                    foreach (var notebook in notExecutedNotebooks)
                    {
                        // Each pending notebook is queued once. What the queue does with it is
                        // outside this component; the loop only watches IsExecuted.
                        ExecutionQueue.Instance.AddToQueue(notebook);
                    }

                    // Poll until all notebooks are executed
                    while (!_disposeCts.IsCancellationRequested && notExecutedNotebooks.Any(n => !n.IsExecuted))
                    {
                        // Polls every 500 ms. It reads IsExecuted on the same notebook objects
                        // that were queued, so the loop ends once every one of them reports
                        // executed or the dialog is disposed. Nothing here runs the notebooks;
                        // this only waits.
                        await Task.Delay(500, _disposeCts.Token); // Check every 500ms
                    }

                    // Clear executing state
                    IsExecutingNotebooks = false;
                    // Reached when every snapshot notebook reports executed, or when the loop
                    // condition sees cancellation between delays. Cancellation during a delay goes
                    // to the OperationCanceledException handler instead.
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (OperationCanceledException)
            {
                // The dialog was disposed while waiting
            }
            catch
            {
                // Silently continue if execution fails
                IsExecutingNotebooks = false;
                // Any other failure clears the flag and re-renders, so the tabs leave the spinner
                // state instead of staying stuck.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Formats a DateTime value for display.
        /// </summary>
        private string GetFormattedDate(DateTime? date)
        {
            // Fixed 24-hour format with seconds, applied to the value as stored without time zone
            // conversion. A null date yields the localized not-applicable text through
            // LocalizedString's string conversion.
            try
            {
                if (date.HasValue)
                {
                    return date.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return L["Label.NotApplicable"];
            }
            catch
            {
                return L["Label.NotApplicable"];
            }
        }

        /// <summary>
        /// Gets the total number of analyses (non-main notebooks) in the investigation.
        /// </summary>
        private int GetTotalAnalysesCount()
        {
            try
            {
                // Counts notebooks not equal to MainNotebook under !=. For example, four notebooks
                // including the main one gives 3. When MainNotebook is null the result is 0 even
                // if the list has entries.
                if (Investigation?.NotebookList != null && Investigation.MainNotebook != null)
                {
                    return Investigation.NotebookList.Count(n => n != Investigation.MainNotebook);
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the number of blocks in the main notebook.
        /// </summary>
        private int GetMainNotebookBlockCount()
        {
            try
            {
                if (Investigation?.MainNotebook != null)
                {
                    // Read directly from the main notebook. A missing main notebook, or an
                    // exception while reading, gives 0.
                    return Investigation.MainNotebook.BlockCount;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the base knowledge text from the investigation.
        /// </summary>
        private string GetBaseKnowledgeText()
        {
            try
            {
                // Return empty if notebooks are still executing
                if (Investigation?.NotebookList == null || IsExecutingNotebooks)
                    return string.Empty;

                // Runs on every render of the base knowledge tab and again on each save click.
                var baseKnowledge = Investigation.GenerateBaseKnowledge();
                return baseKnowledge.ToFullText();
            }
            catch (Exception ex)
            {
                // The exception message is passed as a format argument to the localized string, so
                // the returned text is non-empty and displays like normal content.
                return L["Investigation.Info.ErrorRetrievingBaseKnowledge", ex.Message].Value;
            }
        }

        /// <summary>
        /// Gets a list of notebooks with their execution information.
        /// </summary>
        private List<NotebookInfo> GetNotebookInfoList()
        {
            // The outer catch returns whatever rows were collected so far. The inner catch drops
            // only the failing notebook's row.
            var notebooks = new List<NotebookInfo>();
            try
            {
                if (Investigation?.NotebookList == null)
                    return notebooks;

                foreach (var notebook in Investigation.NotebookList)
                {
                    try
                    {
                        // A null notebook name falls back to the localized unnamed label.
                        var notebookInfo = new NotebookInfo
                        {
                            Name = notebook.Name ?? L["Investigation.Info.UnnamedNotebook"],
                            IsExecuted = notebook.IsExecuted,
                            NotebookId = notebook.NotebookId
                        };

                        // Get execution time
                        if (notebook.IsExecuted && notebook.LastExecutionTimeInMiliseconds > 0)
                        {
                            // Rounded to two decimals and suffixed "ms", so 1234.5678 becomes
                            // "1234.57 ms". Zero or negative values, or a notebook not yet
                            // executed, show not applicable.
                            var seconds = Math.Round(notebook.LastExecutionTimeInMiliseconds, 2);
                            notebookInfo.ExecutionTime = $"{seconds} ms";
                        }
                        else
                        {
                            notebookInfo.ExecutionTime = L["Label.NotApplicable"];
                        }

                        // Get base knowledge word count
                        if (notebook.IsExecuted)
                        {
                            try
                            {
                                // A null base knowledge result counts as 0 words, and an exception
                                // also gives 0. Notebooks not yet executed get 0 without
                                // generating anything.
                                var baseKnowledge = notebook.GenerateBaseKnowledge();
                                notebookInfo.BaseKnowledgeWordCount = baseKnowledge?.WordCount ?? 0;
                            }
                            catch
                            {
                                notebookInfo.BaseKnowledgeWordCount = 0;
                            }
                        }
                        else
                        {
                            notebookInfo.BaseKnowledgeWordCount = 0;
                        }

                        notebooks.Add(notebookInfo);
                    }
                    catch
                    {
                        // Skip notebooks with errors
                    }
                }
            }
            catch
            {
                // Return empty list on error
            }
            return notebooks;
        }

        /// <summary>
        /// Copies text to clipboard using JavaScript.
        /// </summary>
        private async Task CopyToClipboard(string text)
        {
            try
            {
                // Empty text is skipped without calling into the browser. Any failure, such as
                // denied clipboard permission, is swallowed with no feedback to the user.
                if (!string.IsNullOrEmpty(text))
                {
                    await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
                }
            }
            catch
            {
                // Silently fail if clipboard access is denied
            }
        }

        /// <summary>
        /// Saves the base knowledge content to a text file using JavaScript.
        /// </summary>
        private async Task SaveBaseKnowledgeToFile()
        {
            try
            {
                // Recomputed at click time, so a save during execution or with no text returns
                // without doing anything.
                var baseKnowledgeText = GetBaseKnowledgeText();
                if (string.IsNullOrEmpty(baseKnowledgeText))
                    return;

                // The file name is the investigation name or "Investigation" plus a suffix, so
                // "Case A" becomes "Case A_BaseKnowledge.txt".
                var fileName = (Investigation?.Name ?? "Investigation") + "_BaseKnowledge.txt";
                // JSON-serializing the text and the file name turns each into a quoted JavaScript
                // string literal with its quotes and newlines escaped, so both can be embedded
                // directly in the script.
                var jsContent = $@"
                (function() {{
                    const text = {System.Text.Json.JsonSerializer.Serialize(baseKnowledgeText)};
                    const blob = new Blob([text], {{ type: 'text/plain' }});
                    const url = URL.createObjectURL(blob);
                    const a = document.createElement('a');
                    a.href = url;
                    a.download = {System.Text.Json.JsonSerializer.Serialize(fileName)};
                    document.body.appendChild(a);
                    a.click();
                    document.body.removeChild(a);
                    URL.revokeObjectURL(url);
                }})();
            ";

                // The evaluated script builds a Blob, makes a temporary object URL, and clicks a
                // hidden anchor with a download attribute to trigger the save. It then removes the
                // anchor and revokes the URL.
                await JSRuntime.InvokeVoidAsync("eval", jsContent);
            }
            catch
            {
                // Silently fail if file save fails
            }
        }

        /// <summary>
        /// Used only by the copy and save actions.
        /// </summary>
        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Helper class for storing notebook information for display.
        /// </summary>
        private class NotebookInfo
        {
            /// <summary>
            /// Defaults only. GetNotebookInfoList sets Name and ExecutionTime on every row it
            /// builds.
            /// </summary>
            public string Name { get; set; } = string.Empty;
            public bool IsExecuted { get; set; }
            /// <summary>
            /// Always replaced by either the rounded "ms" text or the localized not-applicable
            /// label.
            /// </summary>
            public string ExecutionTime { get; set; } = "N/A";
            /// <summary>
            /// Stays 0 for notebooks not yet executed or whose base knowledge could not be
            /// generated.
            /// </summary>
            public int BaseKnowledgeWordCount { get; set; }
            /// <summary>
            /// The full id is kept so the table can show it in the tooltip and shorten it in the
            /// cell.
            /// </summary>
            public Guid NotebookId { get; set; }
        }
    }
}
