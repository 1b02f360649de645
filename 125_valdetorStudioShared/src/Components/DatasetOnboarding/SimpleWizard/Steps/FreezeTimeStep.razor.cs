/*
 * Lets a wizard user turn on a single FreezeLogTime enrichment block and choose its date. On
 * initialisation it searches the enrichment's notebooks for an existing block: first "Engine
 * Controlled", then "Time Settings", then every notebook. It remembers the first notebook and
 * block it finds and marks the step as enabled and configured. The date input and the quick-date
 * buttons change FreezeDate and set HasChanges. The parent wizard calls SaveAsync, which creates
 * or updates the block and persists the notebook through ApplicationState.SaveDatasetNotebook
 * before raising OnSaved. The confirmed Disable action removes the block at once, whereas
 * switching the toggle off removes it only on the next SaveAsync.
 */
namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using valdetor.Engine.EnrichmentAPI;
    using valdetor.Engine.Enrichment;
    using valdetor.Shared.Services;
    using valdetor.Studio.Shared.Resources;
    using valdetor.Super.Components.Dialog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class FreezeTimeStep : ComponentBase, IWizardStep
    {
        /// <summary>
        /// Inserted verbatim with AddMarkupContent, so the text is not HTML-encoded and its
        /// trailing whitespace becomes part of the rendered markup.
        /// </summary>
        private const string ClockIconMarkup =
            "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-purple-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-purple-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 8v4l3 3m6-3a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg></div></div>\r\n            ";

        private const string CheckIconMarkup =
            "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>\r\n                                ";

        private const string ToggleTrackMarkup =
            "\r\n                            <div class=\"tw-w-11 tw-h-6 tw-bg-gray-200 tw-rounded-full tw-peer peer-checked:tw-bg-primary peer-focus:tw-ring-4 peer-focus:tw-ring-primary/20 after:tw-content-[''] after:tw-absolute after:tw-top-[2px] after:tw-left-[2px] after:tw-bg-white after:tw-rounded-full after:tw-h-5 after:tw-w-5 after:tw-transition-all peer-checked:after:tw-translate-x-full\"></div>";

        private const string DisableIconMarkup =
            "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg>\r\n                            ";

        private const string QuickDateButtonClass =
            "tw-px-4 tw-py-2 tw-text-sm tw-text-primary hover:tw-bg-primary/10 tw-rounded-lg tw-transition-colors";

        /// <summary>
        /// Cascaded from an ancestor. It persists notebooks in SaveAsync and DisableFeature, and
        /// supplies the tenant id used by FormatDate.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// The enrichment whose notebooks are searched on initialisation and which receives a new
        /// "Engine Controlled" notebook when SaveAsync needs one.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        /// <summary>
        /// May be null; the render uses null-conditional access, so a missing value gives an empty
        /// description and an empty reasons list.
        /// </summary>
        [Parameter]
        public WizardStepInfo StepInfo { get; set; }

        /// <summary>
        /// Raised after a successful enabled save and after a confirmed disable; SaveAsync on a
        /// disabled step returns before raising it, even when it has just removed a block.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<FreezeTimeStep> Logger { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        // State
        public bool IsEnabled { get; set; } = false;
        /// <summary>
        /// Becomes true only when an existing block is loaded or a save succeeds, and false again
        /// on confirmed disable; it decides whether the Disable button is rendered.
        /// </summary>
        public bool IsConfigured { get; private set; } = false;
        /// <summary>
        /// Defaults to today at local midnight and is overwritten by the loaded operator's
        /// FreezeTime when a block exists.
        /// </summary>
        private DateTime FreezeDate { get; set; } = DateTime.Today;
        /// <summary>
        /// True while no block is tracked; SaveAsync then looks for or creates the "Engine
        /// Controlled" notebook instead of updating ExistingBlock.
        /// </summary>
        private bool IsNew { get; set; } = true;

        // Existing enrichment references (for update operations)
        private ValdetorEnrichmentNotebook? ExistingNotebook { get; set; }
        /// <summary>
        /// Both references point into the live notebook objects held by Enrichment, so removing the
        /// block or replacing its Operator changes that notebook directly before it is saved.
        /// </summary>
        private EnrichmentBlock? ExistingBlock { get; set; }

        /// <summary>
        /// Implementation of IWizardStep.HasValidData
        /// Returns true because this feature is optional - disabled feature is valid
        /// </summary>
        public bool HasValidData => true;

        /// <summary>
        /// Implementation of IWizardStep.HasChanges
        /// </summary>
        public bool HasChanges { get; private set; }

        // Dialog state
        private bool ShowDisableDialog { get; set; }

        /// <summary>
        /// Show confirmation dialog before disabling
        /// </summary>
        private void ShowDisableConfirmation()
        {
            // Only opens the dialog; nothing is removed until the dialog's confirm callback runs
            // DisableFeature.
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Runs when the disable dialog is confirmed. It clears the flags first, so the UI shows
        /// the feature as off even if removal or saving throws. It then removes the block and
        /// persists the notebook immediately, without waiting for SaveAsync.
        /// </summary>
        private async Task DisableFeature()
        {
            try
            {
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // Remove existing block from notebook
                if (ExistingBlock != null && ExistingNotebook != null)
                {
                    // A null Blocks list skips the removal, but the notebook is still saved and
                    // the references are still cleared.
                    ExistingNotebook.Blocks?.Remove(ExistingBlock);
                    ApplicationState.SaveDatasetNotebook(ExistingNotebook);
                    ExistingBlock = null;
                    // With IsNew true again, a later enable and save adds a fresh block instead of
                    // taking the update path for a block that is gone.
                    IsNew = true;
                }

                // Notify parent of state change
                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Failures are only logged here; unlike SaveAsync, no error message is shown to
                // the user.
                Logger.LogError(ex, "Error disabling Freeze Time feature");
            }
            finally
            {
                // Runs on success and failure alike, so the dialog always closes; re-rendering
                // goes through InvokeAsync because this is reached from the dialog's callback.
                ShowDisableDialog = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        protected override void OnInitialized()
        {
            // Loaded once, when the component first initialises; a later change to the Enrichment
            // parameter does not trigger another search, since only OnInitialized does the
            // loading.
            LoadExistingConfiguration();
        }

        /// <summary>
        /// Searches three places in a fixed order and stops at the first FreezeLogTime found. If
        /// none matches, the defaults remain: disabled, not configured, IsNew true and FreezeDate
        /// today.
        /// </summary>
        private void LoadExistingConfiguration()
        {
            // Look for FreezeLogTime enrichment in the Engine Controlled notebook (new location)
            // Fall back to Time Settings notebook (legacy location) for backwards compatibility
            var engineControlledNotebook = Enrichment.FindNotebook("Engine Controlled");
            // FindNotebook can return null when the notebook does not exist, so each lookup is
            // guarded before its Blocks are read.
            if (engineControlledNotebook != null)
            {
                // FirstOrDefault keeps only the first FreezeLogTime block; any further ones in the
                // notebook are never tracked or edited by this step.
                var existingBlock = engineControlledNotebook.Blocks?.FirstOrDefault(b => b.Operator is FreezeLogTime);
                var existingOperator = existingBlock?.Operator as FreezeLogTime;

                if (existingOperator != null)
                {
                    ExistingNotebook = engineControlledNotebook;
                    ExistingBlock = existingBlock;
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;
                    FreezeDate = existingOperator.FreezeTime;

                    Logger.LogDebug("Loaded Freeze Time from Engine Controlled notebook");
                    // Returning here stops the fallback searches from replacing the reference to
                    // the block just found.
                    return;
                }
            }

            // Check legacy location (Time Settings notebook)
            var timeSettingsNotebook = Enrichment.FindNotebook("Time Settings");
            // A block found here stays in "Time Settings"; because IsNew becomes false, SaveAsync
            // updates it in place in this notebook.
            if (timeSettingsNotebook != null)
            {
                var existingBlock = timeSettingsNotebook.Blocks?.FirstOrDefault(b => b.Operator is FreezeLogTime);
                var existingOperator = existingBlock?.Operator as FreezeLogTime;

                if (existingOperator != null)
                {
                    ExistingNotebook = timeSettingsNotebook;
                    ExistingBlock = existingBlock;
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;
                    FreezeDate = existingOperator.FreezeTime;

                    Logger.LogDebug("Loaded Freeze Time from legacy notebook (will migrate on save)");
                    return;
                }
            }

            // Also check all notebooks in case it's somewhere else
            var notebooks = Enrichment.NotebookList;
            // Scans every notebook, including the two already checked; a null NotebookList is
            // treated as empty, and break keeps the first match in list order.
            foreach (var notebook in notebooks ?? Enumerable.Empty<ValdetorEnrichmentNotebook>())
            {
                var existingBlock = notebook.Blocks?.FirstOrDefault(b => b.Operator is FreezeLogTime);
                var existingOperator = existingBlock?.Operator as FreezeLogTime;

                if (existingOperator != null)
                {
                    ExistingNotebook = notebook;
                    ExistingBlock = existingBlock;
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;
                    FreezeDate = existingOperator.FreezeTime;

                    Logger.LogDebug("Loaded Freeze Time from notebook {NotebookName}", notebook.Name);
                    break;
                }
            }
        }

        /// <summary>
        /// A date input sends its value as yyyy-MM-dd; if TryParse fails, for example because the
        /// field was cleared and the value is empty, FreezeDate and HasChanges are left untouched.
        /// </summary>
        private void HandleDateChanged(ChangeEventArgs e)
        {
            if (DateTime.TryParse(e.Value?.ToString(), out var date))
            {
                FreezeDate = date;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Uses the local current date at midnight, the same value FreezeDate starts with.
        /// </summary>
        private void SetToToday()
        {
            FreezeDate = DateTime.Today;
            HasChanges = true;
            StateHasChanged();
        }

        /// <summary>
        /// The first day of the current month minus one day gives the last day of the previous
        /// month. Any day in March yields the last day of February, whether the 28th or the 29th,
        /// and any day in January rolls back to 31 December of the previous year.
        /// </summary>
        private void SetToEndOfLastMonth()
        {
            var today = DateTime.Today;
            var firstOfThisMonth = new DateTime(today.Year, today.Month, 1);
            FreezeDate = firstOfThisMonth.AddDays(-1);
            HasChanges = true;
            StateHasChanged();
        }

        /// <summary>
        /// Implementation of IWizardStep.SaveAsync
        /// Called by SimpleDatasetWizard when Save button is clicked
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // Returns true only after an enabled configuration has been written. A disabled step
            // and every failure return false, so the wizard cannot tell "removed" from "failed" by
            // the result alone.
            try
            {
                // If disabled, delete the block if it exists
                if (!IsEnabled)
                {
                    // Switching the toggle off changes only IsEnabled, so the tracked block is
                    // removed here, on save, rather than when the toggle changes.
                    if (ExistingBlock != null && ExistingNotebook != null)
                    {
                        ExistingNotebook.Blocks?.Remove(ExistingBlock);
                        ApplicationState.SaveDatasetNotebook(ExistingNotebook);
                        ExistingBlock = null;
                        IsNew = true;
                        Logger.LogInformation("Freeze Time disabled and removed");
                    }
                    return false; // Nothing to save
                }

                // Create new FreezeLogTime with the select date
                var freezeTime = new FreezeLogTime
                {
                    FreezeTime = FreezeDate
                };

                // A new FreezeLogTime is built on every save, and on the update path it replaces
                // the block's Operator rather than changing the existing operator object.
                ValdetorEnrichmentNotebook notebook;

                // The create path reuses an existing "Engine Controlled" notebook if there is one,
                // so at most one such notebook is added to the enrichment by this step.
                if (IsNew)
                {
                    // Find or create Engine Controlled notebook
                    notebook = Enrichment.FindNotebook("Engine Controlled");

                    if (notebook == null)
                    {
                        // The new notebook is linked back to Enrichment and registered with
                        // AddNotebook before the block is appended, so the block is saved along
                        // with it.
                        notebook = new ValdetorEnrichmentNotebook
                        {
                            EnrichmentNotebookId = Guid.NewGuid(),
                            Name = "Engine Controlled",
                            NotebookType = 1,
                            NotebookOrder = 50,  // Engine Controlled notebook order
                            Enrichment = Enrichment,
                            EngineGenerated = false,
                            DateCreated = DateTime.Now
                        };
                        Enrichment.AddNotebook(notebook);
                    }

                    // Create new block
                    var newBlock = new EnrichmentBlock(freezeTime)
                    {
                        Title = $"Freeze Time to {FreezeDate:yyyy-MM-dd}",
                        DateCreated = DateTime.UtcNow
                    };

                    // Recording the new block and clearing IsNew makes later saves update this
                    // block instead of appending another.
                    notebook.AddLast(newBlock);
                    ExistingNotebook = notebook;
                    ExistingBlock = newBlock;
                    IsNew = false;
                }
                else
                {
                    // Update existing block
                    if (ExistingNotebook == null)
                    {
                        // Stops the update path when no notebook is tracked and tells the user
                        // through MessageService instead of throwing.
                        Logger.LogError("Cannot update Freeze Time: ExistingNotebook is null");
                        MessageService.ShowError("Cannot save: Existing configuration not found", null);
                        return false;
                    }

                    notebook = ExistingNotebook;

                    // Only the operator and the title are replaced; the block keeps its position
                    // in the notebook and its original DateCreated.
                    if (ExistingBlock != null)
                    {
                        ExistingBlock.Operator = freezeTime;
                        ExistingBlock.Title = $"Freeze Time to {FreezeDate:yyyy-MM-dd}";
                    }
                    else
                    {
                        // Block was deleted but we're in edit mode - create new block
                        var newBlock = new EnrichmentBlock(freezeTime)
                        {
                            Title = $"Freeze Time to {FreezeDate:yyyy-MM-dd}",
                            DateCreated = DateTime.UtcNow
                        };
                        // Recreates the block at the end of the tracked notebook when the update
                        // path has a notebook but no block reference.
                        notebook.AddLast(newBlock);
                        ExistingBlock = newBlock;
                    }
                }

                // Save using existing method
                ApplicationState.SaveDatasetNotebook(notebook);

                // Update status
                IsConfigured = true;

                // Notify parent of successful save
                await OnSaved.InvokeAsync();

                // Logged only after the notebook is persisted and OnSaved has completed; an
                // exception from either jumps to the catch block instead.
                Logger.LogInformation("Freeze Time saved: {Date}", FreezeDate);
                return true;
            }
            catch (Exception ex)
            {
                // Any change already made in memory to the notebook or block before the exception
                // is not undone here.
                Logger.LogError(ex, "Error saving Freeze Time");
                MessageService.ShowError($"Error saving: {ex.Message}", null);
                return false;
            }
        }

        /// <summary>
        /// Formats dates with the tenant's culture code and falls back to "en-US" when there is no
        /// application state or no tenant id. The "d" format is the culture's short date pattern.
        /// GetCultureInfo throws for an unknown culture name, and that exception would surface
        /// during rendering.
        /// </summary>
        private string FormatDate(DateTime dateTime)
        {
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var formatCode = tenantId.HasValue
                ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US";
            var culture = System.Globalization.CultureInfo.GetCultureInfo(formatCode);
            return dateTime.ToString("d", culture);
        }

        /// <summary>
        /// Builds the markup by hand with constant sequence numbers so Blazor's diff can match
        /// elements between renders. The loop reuses the same numbers for each list item, which is
        /// how generated Razor code handles loops.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The indexer returns a LocalizedString, and returning it as string converts it to its
            // translated value.
            string Text(string key) => L[key];

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-6");

            // Introduction card with the enable toggle
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-bg-gradient-to-br tw-from-purple-50 tw-to-indigo-50 tw-border tw-border-purple-200 tw-rounded-xl tw-p-6");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-start tw-space-x-4");
            builder.AddMarkupContent(6, ClockIconMarkup);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex-1");

            builder.OpenElement(9, "h3");
            builder.AddAttribute(10, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(11, Text("Wizard.FreezeTime.WhatIsTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n                ");

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "tw-text-gray-700 tw-mb-4");
            // WhatIsThis comes from the wizard's step info, not from localisation keys.
            builder.AddContent(15, StepInfo?.WhatIsThis);
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n\r\n                ");

            builder.OpenElement(17, "h4");
            builder.AddAttribute(18, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(19, Text("Wizard.WhyUseIt"));
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                ");

            builder.OpenElement(21, "ul");
            builder.AddAttribute(22, "class", "tw-space-y-1 tw-mb-6");
            // When StepInfo or WhyUseIt is null, the ul element is still emitted but stays empty.
            if (StepInfo?.WhyUseIt != null)
            {
                foreach (string reason in StepInfo.WhyUseIt)
                {
                    builder.OpenElement(23, "li");
                    builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-text-sm tw-text-gray-700");
                    builder.AddMarkupContent(25, CheckIconMarkup);
                    builder.AddContent(26, reason);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n                \r\n                ");

            // Enable toggle
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-items-center tw-justify-between tw-p-4 tw-bg-white tw-rounded-lg tw-border tw-border-purple-200");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-items-center");
            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "class", "tw-relative tw-inline-flex tw-items-center tw-cursor-pointer");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "checkbox");
            builder.AddAttribute(36, "class", "tw-sr-only tw-peer");
            // A two-way binding: the checked state is formatted from IsEnabled, and the binder
            // writes the browser's value back into IsEnabled. SetUpdatesAttributeName tells the
            // renderer that the browser changes "checked" itself. Toggling neither sets HasChanges
            // nor saves.
            builder.AddAttribute(37, "checked", BindConverter.FormatValue(IsEnabled));
            builder.AddAttribute<ChangeEventArgs>(38, "onchange", EventCallback.Factory.CreateBinder(this, value => IsEnabled = value, IsEnabled));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(39, ToggleTrackMarkup);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                        ");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "tw-ml-3 tw-text-sm tw-font-medium tw-text-gray-900");
            builder.AddContent(43, Text("Wizard.FreezeTime.Enable"));
            builder.CloseElement();
            builder.CloseElement();

            // The Disable button appears only for a configured step, so an unsaved toggle-on
            // cannot be disabled through the dialog.
            if (IsConfigured)
            {
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDisableConfirmation));
                builder.AddAttribute(46, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors");
                builder.AddMarkupContent(47, DisableIconMarkup);
                builder.AddContent(48, Text("Wizard.Common.Disable"));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Configuration section
            if (IsEnabled)
            {
                // Shown while IsEnabled is true, so switching the toggle on reveals the date
                // controls on the next render, before anything is saved.
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-transition-all tw-duration-300 tw-ease-in-out");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6 tw-mb-6");
                builder.OpenElement(53, "h3");
                builder.AddAttribute(54, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-4");
                builder.AddContent(55, Text("Wizard.FreezeTime.FreezeDate"));
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n\r\n                ");

                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "tw-flex tw-items-center tw-space-x-4");
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "tw-flex-1");
                builder.OpenElement(61, "label");
                builder.AddAttribute(62, "class", "tw-block tw-text-sm tw-font-medium tw-text-gray-700 tw-mb-1");
                builder.AddContent(63, Text("Wizard.FreezeTime.SelectDate"));
                builder.CloseElement();
                builder.AddMarkupContent(64, "\r\n                        ");
                builder.OpenElement(65, "input");
                builder.AddAttribute(66, "type", "date");
                // HTML date inputs accept only the yyyy-MM-dd form, which is why this is written
                // with a fixed pattern and not with FormatDate.
                builder.AddAttribute(67, "value", FreezeDate.ToString("yyyy-MM-dd"));
                // One-way binding: the value is pushed out and changes come back through
                // HandleDateChanged, which ignores text it cannot parse.
                builder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDateChanged));
                builder.AddAttribute(69, "class", "tw-w-full tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded-lg tw-px-4 tw-py-2");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(70, "\r\n                    ");

                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "tw-flex tw-flex-col tw-space-y-2");
                builder.OpenElement(73, "button");
                // The quick buttons overwrite FreezeDate and mark the step changed; both use the
                // local current date.
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetToToday));
                builder.AddAttribute(75, "class", QuickDateButtonClass);
                builder.AddContent(76, Text("Wizard.FreezeTime.Today"));
                builder.CloseElement();
                builder.AddMarkupContent(77, "\r\n                        ");
                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetToEndOfLastMonth));
                builder.AddAttribute(80, "class", QuickDateButtonClass);
                builder.AddContent(81, Text("Wizard.FreezeTime.EndOfLastMonth"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n\r\n                ");

                // Preview
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "tw-mt-4 tw-p-4 tw-bg-gray-50 tw-rounded-lg");
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "tw-text-sm tw-text-gray-600");
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "tw-font-medium");
                builder.AddContent(89, Text("Wizard.FreezeTime.Preview"));
                builder.AddContent(90, ":");
                builder.CloseElement();
                builder.AddContent(91, " ");
                // The localized text takes the tenant-formatted date as its format argument, so
                // the preview follows the tenant culture while the input above stays ISO.
                builder.AddContent(92, (string)L["Wizard.FreezeTime.PreviewDescription", FormatDate(FreezeDate)]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(93, "\r\n\r\n            \r\n            ");

                // Common use cases
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "tw-bg-amber-50 tw-border tw-border-amber-200 tw-rounded-lg tw-p-4");
                builder.OpenElement(96, "h4");
                builder.AddAttribute(97, "class", "tw-text-sm tw-font-medium tw-text-amber-800 tw-mb-2");
                builder.AddContent(98, Text("Wizard.FreezeTime.CommonUseCases"));
                builder.CloseElement();
                builder.AddMarkupContent(99, "\r\n                ");
                builder.OpenElement(100, "ul");
                builder.AddAttribute(101, "class", "tw-text-sm tw-text-amber-700 tw-space-y-1 tw-list-disc tw-list-inside");
                builder.OpenElement(102, "li");
                builder.AddContent(103, Text("Wizard.FreezeTime.UseCase1"));
                builder.CloseElement();
                builder.AddMarkupContent(104, "\r\n                    ");
                builder.OpenElement(105, "li");
                builder.AddContent(106, Text("Wizard.FreezeTime.UseCase2"));
                builder.CloseElement();
                builder.AddMarkupContent(107, "\r\n                    ");
                builder.OpenElement(108, "li");
                builder.AddContent(109, Text("Wizard.FreezeTime.UseCase3"));
                builder.CloseElement();
                builder.AddMarkupContent(110, "\r\n                    ");
                builder.OpenElement(111, "li");
                builder.AddContent(112, Text("Wizard.FreezeTime.UseCase4"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            // Disable confirmation dialog
            if (ShowDisableDialog)
            {
                // The dialog exists only while ShowDisableDialog is true, which is why
                // IsDialogShown is always passed as true.
                builder.OpenComponent<SuperConfirmationDialog>(113);
                builder.AddComponentParameter(114, "Title", Text("Wizard.FreezeTime.DisableTitle"));
                builder.AddComponentParameter(115, "Text", Text("Wizard.FreezeTime.DisableConfirmation"));
                builder.AddComponentParameter(116, "IsDialogShown", ShowDisableDialog);
                builder.AddComponentParameter(117, "Width", "30%");
                builder.AddComponentParameter(118, "YesText", Text("Wizard.Common.Disable"));
                builder.AddComponentParameter(119, "NoText", Text("Action.Cancel"));
                // Confirmation runs DisableFeature, which closes the dialog in its finally block;
                // close and cancel just clear the flag and remove nothing.
                builder.AddComponentParameter(120, "OnConfirmClick", EventCallback.Factory.Create(this, DisableFeature));
                builder.AddComponentParameter(121, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
                builder.AddComponentParameter(122, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
                builder.CloseComponent();
            }
        }
    }
}
