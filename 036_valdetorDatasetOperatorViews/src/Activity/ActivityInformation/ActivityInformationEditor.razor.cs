/*
 * Lets a user edit per-activity information (display name, color, cost, estimated time,
 * conformance severity, description) for the activities in a case view's event log. On
 * initialization it picks the working operator: a field-by-field copy of the existing block's
 * entries in edit mode, otherwise the wrapper's operator or a new one. It then pairs each activity
 * with an entry, most frequent first, filling new entries from the log's activity info or a
 * rotating palette. Change handlers mutate the shared entry objects and call SaveOperator, which
 * pushes the operator and its serialized settings back to the wrapper.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using static valdetor.BlockViews.CommonViews.DatasetOperatorEditorWrapper;

namespace valdetor.DatasetOperatorViews.Activity.ActivityInformation
{
    public partial class ActivityInformationEditor : ValdetorDatasetOperatorEditorBase
    {
        #region Private Properties

        /// <summary>
        /// Working operator whose Entries list is what gets saved; in edit mode it holds new entry
        /// objects, so edits do not touch the existing block's entries.
        /// </summary>
        private OperatorSetActivityInformation Operator { get; set; }
        /// <summary>
        /// Each item references an entry object inside Operator.Entries, so edits made through an
        /// item land directly in the operator that SaveOperator stores.
        /// </summary>
        private List<ActivityItem> ActivityItems { get; set; }
        private ActivityItem SelectedItem { get; set; }
        private List<SeverityEnum> ValidSeverities { get; set; }
        private List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; set; }
        /// <summary>
        /// Unit and value shown in the time input for the selected item; both are recomputed from
        /// the entry's ticks on every selection.
        /// </summary>
        private TimeSpanDurationTypeEnum SelectedDurationType { get; set; }
        private double? CurrentEstimatedTime { get; set; }

        #endregion

        #region Helper Class

        /// <summary>
        /// Pairs an entry with its event count; Id is a new Guid per build and is the identity
        /// IsSelectedActivity compares.
        /// </summary>
        public class ActivityItem
        {
            public Guid Id { get; set; }
            public required ActivityInfoEntry Entry { get; set; }
            public int Count { get; set; }
        }

        #endregion

        #region Events

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper?.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // The option lists are filled before the operator is resolved, so the selects have
            // values even if later steps throw into RaiseException.
            SetValidSeverities();
            SetValidDurationTypes();

            Operator = DatasetOperatorEditorWrapper.Operator as OperatorSetActivityInformation;

            // In edit mode the existing block's entries replace the wrapper's operator; if the
            // existing block's operator is not this type, the wrapper's operator stays in use.
            if (DatasetOperatorEditorWrapper?.SettingsViewState == ESettingsViewState.Edit)
            {
                var existingOperator = DatasetOperatorEditorWrapper?.ExistingBlock?.Operator as OperatorSetActivityInformation;
                if (existingOperator != null)
                {
                    Operator = new OperatorSetActivityInformation();
                    foreach (var entry in existingOperator.Entries)
                    {
                        Operator.Entries.Add(new ActivityInfoEntry
                        {
                            ActivityName = entry.ActivityName,
                            Color = entry.Color,
                            DisplayName = entry.DisplayName,
                            Description = entry.Description,
                            EstimatedCost = entry.EstimatedCost,
                            EstimatedTimeTicks = entry.EstimatedTimeTicks,
                            ConformanceIssueSeverity = entry.ConformanceIssueSeverity,
                            ConformanceSource = entry.ConformanceSource,
                            ConformanceNotes = entry.ConformanceNotes,
                            ExpectedOrder = entry.ExpectedOrder,
                            IsDerived = entry.IsDerived
                        });
                    }
                }
            }

            // Guarantees a non-null operator, which BuildActivityList needs because it reads and
            // appends to Operator.Entries.
            if (Operator == null)
            {
                Operator = new OperatorSetActivityInformation();
            }

            BuildActivityList(caseView);

            // Selects the first item, which is the most frequent activity because the list is
            // sorted by count.
            if (ActivityItems?.Count > 0)
            {
                SelectedItem = ActivityItems[0];
                SetSelectedDurationType();
            }
        }

        private void BuildActivityList(SuperCaseView caseView)
        {
            // The list is reset first, so a null case view, log or event table leaves an empty
            // list rather than a null one.
            ActivityItems = new List<ActivityItem>();

            if (caseView?.Log?.EventTable == null)
            {
                return;
            }

            var activityFrequencies = caseView.GetFrequencies(caseView.Log.EventTable.ActivityColumnName);

            if (activityFrequencies?.List == null)
            {
                return;
            }

            // Descending by count, e.g. activities with counts 50 and 120 come out as the 120 one,
            // then the 50 one.
            var sortedActivities = activityFrequencies.List
                .OrderByDescending(a => a.Count)
                .ToList();

            var colorCount = ColorHelper.VisuallyDistinctColors.Length;

            for (int i = 0; i < sortedActivities.Count; i++)
            {
                var activity = sortedActivities[i];
                var activityName = activity.Value?.ToString();

                if (string.IsNullOrEmpty(activityName))
                {
                    continue;
                }

                var existingInfo = caseView.Log.ActivityInfoList.FindInfo(activityName);

                // The palette index follows the sorted position, including skipped blank names;
                // with a 10-color palette the activity at position 10 reuses color 0.
                var colorIndex = i % colorCount;
                var generatedColor = ColorHelper.VisuallyDistinctColors[colorIndex];

                // Matched by exact name; saved entries for activities absent from this log stay in
                // Operator.Entries but get no item.
                var entry = Operator.Entries.FirstOrDefault(e => e.ActivityName == activityName);

                ActivityInfoEntry entryToUse;
                if (entry == null)
                {
                    // New entries take every field from the log's activity info when present;
                    // enums are stored as ints and the time as ticks, and the generated color is
                    // used only when no color exists.
                    entryToUse = new ActivityInfoEntry
                    {
                        ActivityName = activityName,
                        Color = existingInfo?.Color ?? generatedColor,
                        DisplayName = existingInfo?.DisplayName,
                        Description = existingInfo?.Description,
                        EstimatedCost = existingInfo?.EstimatedCost,
                        EstimatedTimeTicks = existingInfo?.EstimatedTime?.Ticks,
                        IsDerived = existingInfo?.IsDerived ?? false,
                        ConformanceIssueSeverity = existingInfo?.ConformanceIssueSeverity.HasValue == true ? (int)existingInfo.ConformanceIssueSeverity.Value : null,
                        ConformanceSource = existingInfo?.ConformanceSource.HasValue == true ? (int)existingInfo.ConformanceSource.Value : null,
                        ExpectedOrder = existingInfo?.ExpectedOrder
                    };
                    Operator.Entries.Add(entryToUse);
                }
                else
                {
                    // A saved entry keeps all its values; only a blank color is filled, from the
                    // log's info or the palette.
                    if (string.IsNullOrEmpty(entry.Color))
                    {
                        entry.Color = existingInfo?.Color ?? generatedColor;
                    }
                    entryToUse = entry;
                }

                ActivityItems.Add(new ActivityItem
                {
                    Id = Guid.NewGuid(),
                    Entry = entryToUse,
                    Count = activity.Count
                });
            }
        }

        /// <summary>
        /// Saves the current operator to the wrapper and reports success to the parent; any
        /// exception goes to RaiseException instead.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                SaveOperator();
                NotifyParent(true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        #endregion

        #region Private Functions

        private void SaveOperator()
        {
            // Called after each edit so the wrapper's operator and serialized settings always
            // match the on-screen values.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator?.SaveSettingsToString();
        }

        private void SetValidSeverities()
        {
            ValidSeverities = Enum.GetValues(typeof(SeverityEnum)).Cast<SeverityEnum>().ToList();
        }

        private void SetValidDurationTypes()
        {
            // Only these four units are offered, even if the enum has others.
            ValidDurationTypes = new List<TimeSpanDurationTypeEnum>
            {
                TimeSpanDurationTypeEnum.Second,
                TimeSpanDurationTypeEnum.Minute,
                TimeSpanDurationTypeEnum.Hour,
                TimeSpanDurationTypeEnum.Day
            };
        }

        private void HandleOnItemSelected(ActivityItem item)
        {
            try
            {
                SelectedItem = item;
                // The time input is refreshed for the newly selected entry before the re-render.
                SetSelectedDurationType();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private bool IsSelectedActivity(ActivityItem item)
        {
            // Compares by Id, not by reference, and is false when either side is null.
            return SelectedItem != null && item != null && SelectedItem.Id == item.Id;
        }

        /// <summary>
        /// Picks the largest unit in which the time is at least 1: 5400 seconds gives 1.5 Hour, 90
        /// seconds gives 1.5 Minute, 30 seconds gives 30 Second (seconds are not rounded). Without
        /// ticks the value is null and Minute is shown.
        /// </summary>
        private void SetSelectedDurationType()
        {
            CurrentEstimatedTime = null;
            SelectedDurationType = TimeSpanDurationTypeEnum.Minute;

            if (SelectedItem?.Entry.EstimatedTimeTicks != null)
            {
                var ts = TimeSpan.FromTicks(SelectedItem.Entry.EstimatedTimeTicks.Value);
                SelectedDurationType = TimeSpanDurationTypeEnum.Second;

                if (ts.TotalDays >= 1)
                {
                    CurrentEstimatedTime = Math.Round(ts.TotalDays, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Day;
                }
                else if (ts.TotalHours >= 1)
                {
                    CurrentEstimatedTime = Math.Round(ts.TotalHours, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Hour;
                }
                else if (ts.TotalMinutes >= 1)
                {
                    CurrentEstimatedTime = Math.Round(ts.TotalMinutes, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Minute;
                }
                else
                {
                    CurrentEstimatedTime = ts.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Converts the displayed value and unit back into a TimeSpan; an unlisted unit is treated
        /// as minutes, and a null value yields null, which clears the ticks.
        /// </summary>
        private TimeSpan? GetTimeSpanValue()
        {
            if (CurrentEstimatedTime.HasValue)
            {
                switch (SelectedDurationType)
                {
                    case TimeSpanDurationTypeEnum.Day:
                        return TimeSpan.FromDays(CurrentEstimatedTime.Value);
                    case TimeSpanDurationTypeEnum.Hour:
                        return TimeSpan.FromHours(CurrentEstimatedTime.Value);
                    case TimeSpanDurationTypeEnum.Minute:
                        return TimeSpan.FromMinutes(CurrentEstimatedTime.Value);
                    case TimeSpanDurationTypeEnum.Second:
                        return TimeSpan.FromSeconds(CurrentEstimatedTime.Value);
                    default:
                        return TimeSpan.FromMinutes(CurrentEstimatedTime.Value);
                }
            }
            return null;
        }

        private void HandleOnDisplayNameChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null)
            {
                // Any non-null value is stored, so clearing the field stores an empty string
                // rather than null.
                entry.DisplayName = $"{args.Value}";
                SaveOperator();
            }
        }

        private void HandleOnColorChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null)
            {
                // Stored upper-cased, so colors differing only in letter case end up identical.
                entry.Color = $"{args.Value}".ToUpper();
                SaveOperator();
            }
        }

        private void HandleOnCostChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            // Empty or unparseable text clears the cost to null, and the result is saved either
            // way.
            if (args?.Value != null && double.TryParse($"{args.Value}", out var cost))
            {
                entry.EstimatedCost = cost;
            }
            else
            {
                entry.EstimatedCost = null;
            }

            SaveOperator();
        }

        private void HandleOnEstimatedTimeChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null && double.TryParse($"{args.Value}", out var time))
            {
                // The typed number is read in the current unit, e.g. 2 with Hour stores 2 hours as
                // ticks.
                CurrentEstimatedTime = time;
                entry.EstimatedTimeTicks = GetTimeSpanValue()?.Ticks;
            }
            else
            {
                CurrentEstimatedTime = null;
                entry.EstimatedTimeTicks = null;
            }

            SaveOperator();
        }

        private void HandleOnDurationTypeChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null)
            {
                // Changing the unit keeps the number and reinterprets it, e.g. 2 Hour switched to
                // Minute stores 2 minutes; text that is not an enum name is ignored and nothing is
                // saved.
                if (Enum.TryParse($"{args.Value}", out TimeSpanDurationTypeEnum durationType))
                {
                    SelectedDurationType = durationType;
                    entry.EstimatedTimeTicks = GetTimeSpanValue()?.Ticks;
                    SaveOperator();
                }
            }
        }

        private void HandleOnSeverityChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null && Enum.TryParse($"{args.Value}", out SeverityEnum severity))
            {
                // Choosing a severity marks the source as User; an empty or unknown choice clears
                // both severity and source.
                entry.ConformanceIssueSeverity = (int)severity;
                entry.ConformanceSource = (int)ConformanceIssueSourceEnum.User;
            }
            else
            {
                entry.ConformanceIssueSeverity = null;
                entry.ConformanceSource = null;
            }

            SaveOperator();
        }

        private void HandleOnDescriptionChanged(ActivityInfoEntry entry, ChangeEventArgs args)
        {
            if (args?.Value != null)
            {
                entry.Description = $"{args.Value}";
                SaveOperator();
            }
        }

        private string GetSeverityValue(int? severity)
        {
            // Ints not defined in the enum give an empty string, so the select shows no matching
            // option.
            if (severity.HasValue && Enum.IsDefined(typeof(SeverityEnum), severity.Value))
            {
                return ((SeverityEnum)severity.Value).ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// False when the source is null or User; only the Rule source disables editing.
        /// </summary>
        private bool DisabledForSourceRule()
        {
            // Can't edit rule based design
            return SelectedItem?.Entry.ConformanceSource != null && SelectedItem.Entry.ConformanceSource.Value == (int)ConformanceIssueSourceEnum.Rule;
        }

        private string GetConformanceSourceIcon()
        {
            // Returns a Font Awesome class for Rule or User, and an empty string for no source or
            // any other source value.
            if (SelectedItem?.Entry.ConformanceSource != null)
            {
                var source = (ConformanceIssueSourceEnum)SelectedItem.Entry.ConformanceSource.Value;
                return source switch
                {
                    ConformanceIssueSourceEnum.Rule => "fas fa-exclamation-triangle",
                    ConformanceIssueSourceEnum.User => "fas fa-user",
                    _ => string.Empty
                };
            }
            return string.Empty;
        }

        private string GetConformanceSourceTitle()
        {
            if (SelectedItem?.Entry.ConformanceSource != null)
            {
                var source = (ConformanceIssueSourceEnum)SelectedItem.Entry.ConformanceSource.Value;
                // A stored int that matches no enum member prints as its number.
                return source.ToString();
            }
            return string.Empty;
        }

        #endregion
    }
}
