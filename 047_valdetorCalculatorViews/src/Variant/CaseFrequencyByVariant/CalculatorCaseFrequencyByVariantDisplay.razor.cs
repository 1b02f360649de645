/*
 * Shows a calculator block's case-frequency-by-variant output as either a Variant DNA view or a
 * grid, and keeps the chosen view in the block's JSON display settings. OnInitialized subscribes
 * to the block's ExecutedEvent so each execution reloads the output. OnAfterRender does the first
 * load after the first render and then sets Ready, and Dispose removes the subscription. On a
 * dashboard the settings are read from FullCalculatorSelector.JsonText; otherwise they come from
 * the block itself. Changing the view through the select rewrites the block's settings and
 * publishes them only once Ready is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.CaseFrequencyByVariant;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.Blocks;
using valdetor.Studio.VariantDna.VariantOverview;
using System.Text.Json;

namespace valdetor.CalculatorViews.Variant.CaseFrequencyByVariant
{
    public class CalculatorCaseFrequencyByVariantDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        internal CalculatorCaseFrequencyByVariantDisplaySettings DisplaySettings { get; private set; }

        [Inject]
        private ILogger<CalculatorCaseFrequencyByVariantDisplay> Log { get; set; }

        private CalculatorVariantsOutput VariantsOutput { get; set; }

        private SuperCaseView VariantsCaseView { get; set; }

        public string CurrentDisplay { get; private set; } = "";

        public bool Reset { get; private set; } = false;

        public bool Ready { get; private set; } = false;

        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                // Without this handler, re-running the block would leave the panel showing stale
                // output.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
            // The event may be raised outside the renderer's context, so the re-render is
            // marshalled with InvokeAsync and not awaited.
            _ = InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // The first render has no output yet and shows only the description. This load
                // plus StateHasChanged triggers a second render with the chart or grid.
                SetData();
                Ready = true;
                StateHasChanged();
            }
        }

        private void SetData()
        {
            try
            {
                // If the block is not a CalculatorBlock, displayBlock is null and the next line
                // throws. That exception, like invalid JSON below, goes to RaiseException.
                var displayBlock = ExistingBlock as CalculatorBlock;
                VariantsOutput = displayBlock.OutputData as CalculatorVariantsOutput;
                VariantsCaseView = displayBlock.OutputCaseView;

                if (IsDisplayingOnDashboard)
                {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                }
                else
                {
                    SetDisplaySettings(ExistingBlock?.DisplaySettings);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetDisplaySettings(string jsonSettings)
        {
            if (!string.IsNullOrWhiteSpace(jsonSettings))
            {
                // Input of "null" deserializes to null and takes the default branch. JSON without
                // a DisplayType property keeps the class default "VariantDNA", while
                // {"DisplayType":"Grid"} selects the grid.
                DisplaySettings = System.Text.Json.JsonSerializer.Deserialize<CalculatorCaseFrequencyByVariantDisplaySettings>(jsonSettings);
                if (DisplaySettings != null)
                {
                    CurrentDisplay = DisplaySettings.DisplayType;
                }
                else
                {
                    CurrentDisplay = "VariantDNA";
                    DisplaySettings = new CalculatorCaseFrequencyByVariantDisplaySettings()
                    {
                        DisplayType = CurrentDisplay
                    };
                }
            }
            else
            {
                // Empty or whitespace settings fall back to the Variant DNA view and store
                // matching settings, so GetCurrentDisplaySettings always has something to
                // serialize.
                CurrentDisplay = "VariantDNA";
                DisplaySettings = new CalculatorCaseFrequencyByVariantDisplaySettings()
                {
                    DisplayType = CurrentDisplay
                };
            }
        }

        public async Task HandleChangeDisplayType(ChangeEventArgs args)
        {
            // Reset is raised and rendered first, with a 1 ms yield so that render can happen,
            // before the new type is applied. It is then cleared the same way.
            Reset = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            CurrentDisplay = $"{args.Value}";
            DisplaySettings = new CalculatorCaseFrequencyByVariantDisplaySettings()
            {
                DisplayType = CurrentDisplay
            };
            // The new choice is saved to the block before Reset is cleared.
            UpdateBlockDisplaySettings();
            Reset = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    var stringSettings = JsonSerializer.Serialize(DisplaySettings);
                    ExistingBlock.DisplaySettings = stringSettings;
                    // Publishing waits for Ready, which becomes true only after the first render
                    // has loaded data.
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
                else
                {
                    DisplaySettings = new CalculatorCaseFrequencyByVariantDisplaySettings()
                    {
                        DisplayType = CurrentDisplay,
                    };
                    ExistingBlock.DisplaySettings = JsonSerializer.Serialize(DisplaySettings);
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public List<string> GetDashboardPanelDisplayTypes()
        {
            // These values must match the select options and the "Grid" comparison in
            // BuildRenderTree.
            return new List<string>()
            {
                "VariantDNA",
                "Grid",
            };
        }

        public string GetCurrentDisplayType()
        {
            if (DisplaySettings != null)
            {
                // A settings object whose DisplayType was deserialized as null reports an empty
                // string.
                return DisplaySettings.DisplayType ?? "";
            }
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return JsonSerializer.Serialize(DisplaySettings);
            }
            return string.Empty;
        }

        private string GetHeight()
        {
            // Export and dashboard views fill their container, while the standalone block view
            // uses a fixed 24rem height.
            if (IsExportMode)
            {
                return "100%";
            }
            else if (IsDisplayingOnDashboard)
            {
                return "100%";
            }
            return "24rem";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a block there is nothing to describe or display, so no markup is emitted.
            if (ExistingBlock == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-overflow-auto tw-flex-1");

            if (!IsDisplayingOnDashboard && !IsExportMode)
            {
                builder.OpenComponent<BlockDescription>(2);
                builder.AddComponentParameter(3, "Description", ExistingBlock.Description);
                builder.CloseComponent();
            }

            if (VariantsOutput != null && VariantsCaseView != null)
            {
                // The view selector appears only in the standalone block view, so on dashboards
                // and in exports the saved type is fixed.
                if (!IsDisplayingOnDashboard && !IsExportMode)
                {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-items-end tw-pb-4");
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-space-x-4");
                    builder.OpenElement(8, "select");
                    builder.AddAttribute(9, "value", CurrentDisplay);
                    builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeDisplayType));
                    builder.AddAttribute(11, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                    builder.OpenElement(12, "option");
                    builder.AddAttribute(13, "value", "VariantDNA");
                    builder.AddContent(14, "Variant DNA");
                    builder.CloseElement();
                    builder.OpenElement(15, "option");
                    builder.AddAttribute(16, "value", "Grid");
                    builder.AddContent(17, "Grid");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(18, "div");
                // The element id includes BlockId, which makes each block's display container
                // addressable on a page holding several blocks.
                builder.AddAttribute(19, "id", $"block-display-{ExistingBlock.BlockId}");
                builder.AddAttribute(20, "class", "tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
                builder.AddAttribute(21, "style", "height: " + GetHeight() + ";");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-flex-1 tw-w-full tw-overflow-auto");

                // Any value other than "Grid", including null or an unknown type from stored JSON,
                // falls through to the Variant DNA view.
                if (CurrentDisplay == "Grid")
                {
                    builder.OpenComponent<CaseFrequencyByVariantGrid>(24);
                    builder.AddComponentParameter(25, "InvestigationId", InvestigationId);
                    builder.AddComponentParameter(26, "VariantsOutput", VariantsOutput);
                    builder.AddComponentParameter(27, "CaseView", VariantsCaseView);
                    // Keying on the output instance makes Blazor recreate the grid, discarding its
                    // internal state, whenever a block execution supplies a new output object.
                    builder.SetKey(VariantsOutput);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<VariantDnaInfo>(28);
                    builder.AddComponentParameter(29, "CaseView", VariantsCaseView);
                    // Edits are disabled in this view, and the controls are hidden in export mode.
                    builder.AddComponentParameter(30, "DisableEdits", true);
                    builder.AddComponentParameter(31, "HideControls", IsExportMode);
                    builder.CloseComponent();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }

    /// <summary>
    /// The initializer default applies whenever stored JSON omits DisplayType.
    /// </summary>
    internal class CalculatorCaseFrequencyByVariantDisplaySettings
    {
        public string DisplayType { get; set; } = "VariantDNA";
    }
}
