/*
 * Renders one row of the paste dialog: a label for one source dataset, a select of target datasets
 * and a link that widens the list. On the first render the targets are narrowed to those that
 * share the source's ProcessName, with a fallback to all targets when none match. The list is
 * sorted by name, and a default target is chosen and reported through OnTargetChanged. User picks
 * and the default both go through HandleOnTargetChanged, which parses the option value back into a
 * Guid and raises the callback with the source and target ids.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Copy
{
    public class PasteEntityDatasetSelector: ComponentBase
    {
        #region Parameters

        [Parameter]
        public Datasets.Dataset SourceDataset { get; set; }

        [Parameter]
        public IEnumerable<Datasets.Dataset> TargetDatasets { get; set; }

        [Inject]
        public required IStringLocalizer<Studio.Shared.Resources.SharedResources> L { get; set; }

        [Parameter]
        public EventCallback<(Guid sourceId, Guid targetId)> OnTargetChanged { get; set; }

        #endregion

        /// <summary>
        /// Holds the chosen target id; Guid.Empty until a default or a user pick is applied, and
        /// rendered as the select's current value.
        /// </summary>
        private Guid SelectedTargetDataset { get; set; }

        private IEnumerable<Datasets.Dataset> ValidTargetDatasets { get; set; }

        /// <summary>
        /// Still false during the first SetValidTargetDatasets call, so the process filter applies;
        /// afterwards true when nothing was filtered out, which hides the show-all link.
        /// </summary>
        private bool ShowAllDatasets { get; set; }

        private bool HasTargetDatasetsSelection { get; set; }

        /// <summary>
        /// While true, the select is left out of the render tree, so it is built afresh with the
        /// new option list.
        /// </summary>
        private bool Refresh { get; set; }

        private bool TargetDatasetsAvailable { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetValidTargetDatasets();

                    var enabled = TargetDatasets != null && TargetDatasets.Any();
                    // Example: with 5 targets of which 2 share the source's process, 2 are valid
                    // and the link stays; if all 5 share it, the counts match and the link is
                    // hidden. Having no targets at all also counts as showing all.
                    ShowAllDatasets = !enabled || 
                        (ValidTargetDatasets != null && TargetDatasets != null && ValidTargetDatasets.Count() == TargetDatasets.Count());

                    await SetDefaultSelectedDataset();

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task SetDefaultSelectedDataset()
        {
            // Without any valid target nothing is reported, so the dialog's entry for this source
            // stays Guid.Empty.
            if(HasTargetDatasetsSelection)
            {
                var datasetId = Guid.Empty;
                if (ValidTargetDatasets != null && ValidTargetDatasets.Any())
                {
                    // first try to find a target dataset with the same name as source dataset
                    var matchingDataset = ValidTargetDatasets.FirstOrDefault(d => d.Name == SourceDataset.Name);
                    if(matchingDataset != null)
                    {
                        datasetId = matchingDataset.DatasetId;
                    }
                    else
                    {
                        // else, try to find a target dataset with all the source columns same.
                        matchingDataset = ValidTargetDatasets.FirstOrDefault(d => SourceDataset.AllColumnParametersSame(d));
                        if(matchingDataset != null)
                        {
                            datasetId = matchingDataset.DatasetId;
                        }
                        else
                        {
                            // else, try to find a target dataset with any of the source columns same.
                            matchingDataset = ValidTargetDatasets.FirstOrDefault(d => SourceDataset.AnyColumnParametersSame(d));
                            if (matchingDataset != null)
                            {
                                datasetId = matchingDataset.DatasetId;
                            }
                            else
                            {
                                // else, just use the first valid target dataset
                                datasetId = ValidTargetDatasets.FirstOrDefault()?.DatasetId ?? Guid.Empty;
                            }
                        }
                    }
                }

                // The id goes through the same string path as a select change, which stores it and
                // raises OnTargetChanged.
                await HandleOnTargetChanged(datasetId.ToString());
            }
        }

        private void SetValidTargetDatasets()
        {
            if (SourceDataset != null && TargetDatasets != null && TargetDatasets.Any())
            {
                if (ShowAllDatasets)
                {
                    ValidTargetDatasets = TargetDatasets;
                }
                else
                {
                    // An empty source ProcessName lets every target through; otherwise the match
                    // is exact. Example: source process P with targets a(P) and b(Q) keeps only a,
                    // while source process R keeps none and falls back to both.
                    ValidTargetDatasets = TargetDatasets.Where(t => string.IsNullOrEmpty(SourceDataset.ProcessName) || t.ProcessName == SourceDataset.ProcessName).ToList();
                    if (ValidTargetDatasets == null || (ValidTargetDatasets != null && !ValidTargetDatasets.Any()))
                    {
                        ValidTargetDatasets = TargetDatasets;
                    }
                }

                // OrderBy is deferred, so the sort runs again on each enumeration, including
                // Count() and every render.
                ValidTargetDatasets = ValidTargetDatasets?.OrderBy(d => d.Name);
            }

            // Evaluated even when the branch above is skipped, in which case ValidTargetDatasets
            // keeps its earlier value (null before any load).
            HasTargetDatasetsSelection = ValidTargetDatasets != null && ValidTargetDatasets.Any();
        }

        private async Task HandleOnShowAll()
        {
            try
            {
                // The render with Refresh set removes the select, and the later one adds it back
                // with the widened list; the filtered list was a subset of all targets, so the
                // current selection stays among the options.
                Refresh = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Set before rebuilding so SetValidTargetDatasets takes the unfiltered branch and
                // the link disappears on the next render.
                ShowAllDatasets = true;

                SetValidTargetDatasets();

                Refresh = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception)
            {
            }
        }

        private string GetSourceDatasetLabel(Datasets.Dataset source)
        {
            if(source != null)
            {
                // Example: Name "Orders" with no ProcessName gives "Orders (", then the localized
                // Copy.Generic text, then ")".
                var pm = string.IsNullOrEmpty(source.ProcessName) ? L["Copy.Generic"] : source.ProcessName;

                return $"{source.Name} ({pm})";
            }

            return L["Copy.Dataset"];
        }

        private async Task HandleOnTargetChanged(string args)
        {
            try
            {
                // Strings that are not Guids are ignored; Guid.Empty does parse and is reported as
                // an empty target.
                if (Guid.TryParse(args, out var id))
                {
                    SelectedTargetDataset = id;
                    await OnTargetChanged.InvokeAsync((sourceId: SourceDataset.DatasetId, targetId: SelectedTargetDataset));
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "tw-flex tw-items-center tw-justify-between");
            __builder.OpenElement(3, "span");
            __builder.AddContent(4, L["Copy.Source"].Value);
            __builder.AddContent(5, ": ");
            __builder.AddContent(6, GetSourceDatasetLabel(SourceDataset));
            __builder.CloseElement();

            if (!ShowAllDatasets)
            {
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "tw-underline tw-cursor-pointer tw-text-sm");
                __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnShowAll));
                __builder.AddContent(10, L["Copy.ShowAll"].Value);
                __builder.CloseElement();
            }

            __builder.CloseElement();

            if (!Refresh)
            {
                __builder.OpenComponent<SuperSelect<string>>(11);
                __builder.AddComponentParameter(12, "ValueField", "Value");
                __builder.AddComponentParameter(13, "Value", SelectedTargetDataset.ToString());
                __builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnTargetChanged));
                // With no valid targets the select is disabled and holds a single Guid.Empty
                // option.
                __builder.AddComponentParameter(15, "Disable", !HasTargetDatasetsSelection);
                __builder.AddAttribute(16, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    if (HasTargetDatasetsSelection)
                    {
                        foreach (var targetDataset in ValidTargetDatasets)
                        {
                            __builder2.OpenElement(17, "option");
                            __builder2.AddAttribute(18, "value", (object)targetDataset.DatasetId);
                            __builder2.AddContent(19, targetDataset.Name);
                            __builder2.CloseElement();
                        }
                    }
                    else
                    {
                        __builder2.OpenElement(20, "option");
                        __builder2.AddAttribute(21, "value", (object)Guid.Empty);
                        __builder2.AddContent(22, L["Copy.NoDatasetAvailable"].Value);
                        __builder2.CloseElement();
                    }
                }));
                __builder.CloseComponent();
            }

            __builder.CloseElement();
        }
    }
}
