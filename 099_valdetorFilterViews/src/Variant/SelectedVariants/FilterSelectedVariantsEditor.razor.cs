/*
 * Edits a filter that keeps only chosen process variants. SetDefaultValues loads every VariantInfo
 * of the case view and builds a color per activity. In Edit mode it re-selects the variants whose
 * Variant string appears in the saved filter. The working selection lives in SelectedVariantInfos,
 * which HandleSelection adds to or removes from and HasVariantInfo queries. ValidateInputSettings
 * copies that selection into Filter.VariantNames and reports success even for an empty selection.
 * The remaining helpers resolve variant names, activity display names and badge items from the
 * case view's log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Components.VariantList;

namespace valdetor.FilterViews.Variant.SelectedVariants
{

    public partial class FilterSelectedVariantsEditor: ValdetorFilterEditorBase
    {
        /// <summary>
        /// Created once with the component and returned by GetFilter, so the parent receives the
        /// VariantNames written by ValidateInputSettings.
        /// </summary>
        private valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariants Filter { get; set; } = new FilterSelectedVariants();
        public VariantInfo[] Variants { get; private set; } = Array.Empty<VariantInfo>();
        public Dictionary<string, Color> ActivityColors { get; private set; } = new Dictionary<string, Color>();
        public List<SuperVariantInfo> SuperVariants { get; private set; } = new List<SuperVariantInfo>();
        public SuperActivityInfoList ActivityInfoList { get; private set; }
        public List<VariantInfo> SelectedVariantInfos { get; private set; } = new List<VariantInfo>();

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        protected override void OnInitialized()
        {
            SetDefaultValues(EditorWrapper.CaseView);
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            if (SelectedVariantInfos == null)
            {
                SelectedVariantInfos = new List<VariantInfo>();
            }
            // Variants must be loaded before the Edit branch, since saved names are matched
            // against this array.
            Variants = FilterSelectedVariants.GetAllVariantInfos(caseView);
            SetActivityColors();

            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // Nothing to do
                    break;
                case ESettingsViewState.Edit:
                    var block = EditorWrapper.ExistingBlock as FilterBlock;
                    var existingFilter = block.Filter as FilterSelectedVariants;
                    if (existingFilter != null && Filter != null)
                    {
                        // Initialize selected variants from the filter's variant names
                        Filter.VariantNames = existingFilter.VariantNames;

                        // Find and mark the matching variants in the Variants array
                        if (Filter.VariantNames != null)
                        {
                            foreach (string variant in Filter.VariantNames)
                            {
                                // The first match by Variant string is used; a saved name with no
                                // match in the current case view is skipped, stays unselected and
                                // drops out of VariantNames on the next ValidateInputSettings.
                                var variantInfo = Variants.FirstOrDefault(x => x.Variant == variant);
                                if (variantInfo != null)
                                {
                                    HandleSelection(true, variantInfo);
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Prefers the log's SuperVariantInfo name when it is non-empty, otherwise the
        /// VariantInfo's own name; a null variantInfo yields null.
        /// </summary>
        private string GetVariantName(VariantInfo variantInfo)
        {
            // Try to find the SuperVariantInfo to get the proper variant name
            var superVariantInfo = GetSuperVariantInfo(variantInfo);
            if (!string.IsNullOrEmpty(superVariantInfo?.VariantName))
            {
                return superVariantInfo.VariantName;
            }

            // Fallback to the VariantInfo's VariantName
            return variantInfo?.VariantName;
        }

        /// <summary>
        /// The lookup key is the sample case's VariantFullString; null is returned when the variant
        /// or the case view is missing.
        /// </summary>
        private SuperVariantInfo GetSuperVariantInfo(VariantInfo variant)
        {
            if (variant != null && EditorWrapper.CaseView != null)
            {
                return EditorWrapper.CaseView.Log.VariantInfoList.GetVariantInfo(variant.SampleCase?.VariantFullString);
            }
            return null;
        }

        /// <summary>
        /// Without a case view this returns early, leaving SuperVariants and ActivityColors at
        /// their empty initial values and ActivityInfoList null.
        /// </summary>
        private void SetActivityColors()
        {
            if (EditorWrapper.CaseView == null)
            {
                return;
            }

            // Load all variant infos
            SuperVariants = EditorWrapper.CaseView.Log.VariantInfoList.GetVariantInfoList().ToList();

            // Load all activity infos
            ActivityInfoList = EditorWrapper.CaseView.Log.ActivityInfoList;

            // Get all unique activities from the case view
            var allActivities = EditorWrapper.CaseView.GetAllActivities().ToList();

            ActivityColors = new Dictionary<string, Color>();

            // Use ColorHelper's distinct colors
            int totalColors = ColorHelper.VisuallyDistinctColors.Length;

            for (int i = 0; i < allActivities.Count; i++)
            {
                string activity = allActivities[i];

                // The palette wraps around: if it held 10 entries, the activity at i = 11 would
                // reuse entry 1.
                int colorIndex = i % totalColors;
                Color color = ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorIndex]);

                // Try to use the activity's defined color if available
                SuperActivityInfo activityInfo = ActivityInfoList.FindInfo(activity);
                // An activity's own non-null Color overrides the palette entry picked above.
                if (activityInfo != null && activityInfo.Color != null)
                {
                    color = ColorTranslator.FromHtml(activityInfo.Color);
                }

                // Indexer assignment means a repeated activity name overwrites its earlier color
                // instead of throwing.
                ActivityColors[activity] = color;
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when the block holds no FilterSelectedVariants or
        /// an exception occurs; otherwise the count of saved names is shown as text, "0" when
        /// VariantNames is null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                var existingBlock = block as FilterBlock;
                var existingFilter = existingBlock?.Filter as FilterSelectedVariants;
                if (existingFilter != null)
                {
                    return new Dictionary<string, object>
                    {
                        { "Selected Variants", existingFilter.VariantNames == null ? "0" : $"{existingFilter.VariantNames.Length}" }
                    };
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
            return null;
        }

        private void HandleSelection(bool selected, VariantInfo variantInfo)
        {
            if (SelectedVariantInfos == null)
            {
                SelectedVariantInfos = new List<VariantInfo>();
            }

            if (selected)
            {
                // The Contains check keeps the list free of duplicates when the same variant is
                // selected twice; removing an unselected one does nothing.
                if (!SelectedVariantInfos.Contains(variantInfo))
                {
                    SelectedVariantInfos.Add(variantInfo);
                }
            }
            else
            {
                SelectedVariantInfos.Remove(variantInfo);
            }
        }

        private bool HasVariantInfo(VariantInfo variantInfo)
        {
            // A null list counts as nothing selected.
            if (SelectedVariantInfos == null)
            {
                return false;
            }
            return SelectedVariantInfos.Contains(variantInfo);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Update the filter's variant names based on selections
                // If no variants are selected, use an empty array - this is valid
                if (SelectedVariantInfos == null)
                {
                    Filter.VariantNames = Array.Empty<string>();
                }
                else
                {
                    // A null Variant becomes "", so the array keeps one entry per selected item,
                    // in selection order.
                    Filter.VariantNames = SelectedVariantInfos.Select(x => x.Variant ?? "").ToArray();
                }

                ValidationErrorMessages.Clear();
                // Selecting no variants is valid
                NotifyParent(true);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private ActivityBadgeItem[] GetProcessedActivities(SuperCaseRow caseRow)
        {
            // A missing row or event list yields an empty badge array instead of calling
            // ProcessEvents.
            if (caseRow?.Events == null)
            {
                return Array.Empty<ActivityBadgeItem>();
            }

            return ActivityBadgeHelpers.ProcessEvents(caseRow.Events, false, ActivityInfoList);
        }

        /// <summary>
        /// Falls back to the raw name when there is no case view, no matching info or an empty
        /// DisplayName.
        /// </summary>
        private string GetActivityDisplayName(string activityName)
        {
            if (EditorWrapper.CaseView != null)
            {
                var activityInfo = EditorWrapper.CaseView.Log.ActivityInfoList.FindInfo(activityName);
                if (activityInfo != null && !string.IsNullOrEmpty(activityInfo.DisplayName))
                {
                    return activityInfo.DisplayName;
                }
            }
            return activityName;
        }
    }
}
