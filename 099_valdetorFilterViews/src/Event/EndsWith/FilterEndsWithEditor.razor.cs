/*
 * Provides a Blazor editor for an event "ends with" filter, where the user picks an event column
 * and then ticks values of that column. After the first render, SetDefaultValues loads the column
 * list and, when editing, copies the existing filter and rebuilds the value list. Choosing a
 * column clears the chosen values and reloads the candidate values with their case counts,
 * percentages and colors. Checklist changes write the chosen names back into Filter.ColumnValues,
 * and validation reports its result to the parent wrapper.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using valdetor.Super.Components.Checklist;

namespace valdetor.FilterViews.Event.EndsWith
{
    public class FilterEndsWithEditor : ValdetorFilterEditorBase
    {
        public List<string> AllEventColumns { get; set; }
        public valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith Filter { get; set; }
        public FilterEndsWithValidator FilterValidator { get; set; }

        private List<ActivityInfo> Activities { get; set; }
        private HashSet<ActivityInfo> SelectedActivities { get; set; }
        private bool IsActivityNameSelected { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                Filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith();
                FilterValidator = new FilterEndsWithValidator();
                Activities = new List<ActivityInfo>();
                SelectedActivities = new HashSet<ActivityInfo>();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Defaults load only after the first render, so that render draws with no column list; the
        /// one-millisecond delay yields before StateHasChanged redraws with the loaded data. Errors
        /// thrown by SetDefaultValues, such as a failed cast in edit mode, end up in RaiseException
        /// here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
                try
                {
                    SetDefaultValues(EditorWrapper.CaseView);
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    RaiseException(e);
                }
        }

        /// <summary>
        /// Builds a one-entry summary of column name to chosen values for a FilterBlock holding
        /// this filter type; any other block gives an empty dictionary.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block is valdetor.Engine.Blocks.FilterBlock filterBlock)
            {
                if (filterBlock.Filter is valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith actualFilter)
                {
                    Dictionary<string, object> returnValue = new Dictionary<string, object>();
                    // More than five values are shortened: for seven values a to g the entry reads
                    // "a, b, c, d, e + 2 more.".
                    if (actualFilter.ColumnValues.Length > 5)
                    {
                        returnValue.Add(actualFilter.ColumnName, $"{string.Join(", ", actualFilter.ColumnValues.Take(5))} + {actualFilter.ColumnValues.Count() - 5} more.");
                    }
                    else
                    {
                        returnValue.Add(actualFilter.ColumnName, string.Join(", ", actualFilter.ColumnValues));
                    }
                    return returnValue;
                }
            }

            return new Dictionary<string, object>();
        }

        private void EventColumnChanged(string e)
        {
            try
            {
                // ColumnValues is cleared so values chosen for the previous column are not kept;
                // the rebuild below therefore starts with nothing selected.
                Filter.ColumnName = e;
                Filter.ColumnValues = null;
                // True for every column except "ActivityName"; it is passed as HideColorCode, so
                // color codes show only for the ActivityName column.
                IsActivityNameSelected = Filter.ColumnName != "ActivityName";
                SetValidActivityValues(EditorWrapper.CaseView);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Rebuilds Activities and SelectedActivities from scratch, marking as selected each value
        /// whose name is in Filter.ColumnValues. When ColumnValues is null, nothing is selected,
        /// and when GetStats returns null, both lists stay empty.
        /// </summary>
        private void SetValidActivityValues(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            SelectedActivities.Clear();
            Activities.Clear();

            DataTable data = valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith.GetValidEventValues(EditorWrapper.CaseView, Filter.ColumnName);

            List<ActivityInfo> activities = GetStats(data, caseView.Log.ActivityInfoList);
            if (activities != null)
            {
                foreach (var activity in activities)
                {
                    if (Filter.ColumnValues != null && Filter.ColumnValues.Contains(activity.Name))
                    {
                        if (!SelectedActivities.Contains(activity))
                        {
                            SelectedActivities.Add(activity);
                        }
                    }
                    Activities.Add(activity);
                }
            }
        }

        /// <summary>
        /// Turns each row of the value table into an ActivityInfo, reading the name from column 0,
        /// the case count from column 1 and the case fraction from column 2. Returns null when
        /// there is no table.
        /// </summary>
        private List<ActivityInfo> GetStats(DataTable data, valdetor.Engine.Model.Super.SuperActivityInfoList activityInfos)
        {
            if (data != null)
            {
                var list = activityInfos?.GetList();
                var stats = new List<ActivityInfo>();

                foreach (DataRow row in data.Rows)
                {
                    ActivityInfo stat = default(ActivityInfo);
                    stat.Name = row.Field<string>(0);
                    stat.CaseCount = row.Field<long>(1);
                    // For example, a stored fraction of 0.25 becomes 25.
                    stat.CasePercent = row.Field<double>(2) * 100; // In the database, '% of cases' is a fraction (0.0-1.0)

                    if (activityInfos != null)
                    {
                        // Color comes from the first activity whose name matches exactly; with no
                        // match HexColor keeps its default.
                        var activity = list.FirstOrDefault(a => a.ActivityName != null && a.ActivityName.Equals(stat.Name));
                        if (activity != null)
                        {
                            stat.HexColor = activity.Color;
                        }
                    }

                    stats.Add(stat);
                }

                return stats;
            }

            return null;
        }

        protected override void SetDefaultValues(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            AllEventColumns = valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith.GetValidEventColumns(EditorWrapper.CaseView).ToList();

            // Add starts with an empty column. Edit copies column, remove flag and values from the
            // existing block's filter and then fills the checklist. Other states only load the
            // column list.
            switch (EditorWrapper.SettingsViewState)
            {
                case BlockViews.ESettingsViewState.Add:
                    Filter.ColumnName = "";
                    break;

                case BlockViews.ESettingsViewState.Edit:
                    valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith existingFilter = ((valdetor.Engine.Blocks.FilterBlock)EditorWrapper.ExistingBlock).Filter as valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith;
                    Filter.ColumnName = existingFilter.ColumnName;
                    Filter.RemoveFilter = existingFilter.RemoveFilter;
                    Filter.ColumnValues = existingFilter.ColumnValues;
                    SetValidActivityValues(EditorWrapper.CaseView);
                    StateHasChanged();
                    break;
            }
        }

        /// <summary>
        /// Returns the live Filter instance, so whatever the controls have written into it is what
        /// the caller receives.
        /// </summary>
        protected override valdetor.Engine.FilterAndCalculator.Filter.IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// No title is generated for this filter; the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // On failure the error texts are stored; on success ValidationErrorMessages is
                // left as it was. The parent is told the outcome either way.
                var validationResult = FilterValidator.Validate(Filter);

                if (!validationResult.IsValid)
                {
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(validationResult.IsValid);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Keeps Filter.ColumnValues and SelectedActivities in step with the checklist. A null
        /// argument changes nothing, and the re-render comes from the EventCallback bound to this
        /// component.
        /// </summary>
        private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
        {
            try
            {
                if (args != null)
                {
                    Filter.ColumnValues = args.Select(a => a.Name).ToArray();
                    SelectedActivities = new HashSet<ActivityInfo>(args);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Nothing renders until Filter exists. The sequence numbers are fixed constants so
        /// Blazor's diffing can match elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Filter == null)
            {
                return;
            }

            // The column dropdown appears only once SetDefaultValues has filled AllEventColumns.
            if (AllEventColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Activity Attribute");
                builder.AddComponentParameter(2, "Items", AllEventColumns);
                // OnSelectedItemChanged reloads the values through EventColumnChanged, while
                // SelectedItemChanged below only stores the chosen name.
                builder.AddComponentParameter(3, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, EventColumnChanged));
                builder.AddComponentParameter(4, "SelectedItem", Filter.ColumnName);
                builder.AddComponentParameter(5, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => { Filter.ColumnName = value; }));
                builder.CloseComponent();
            }

            // The value checklist is drawn only when the chosen column has at least one value.
            if (Activities != null && Activities.Any())
            {
                RenderFragment<ActivityInfo> childTemplate = item => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ActivityInfoItem>(12);
                    itemBuilder.AddComponentParameter(13, "Info", item);
                    itemBuilder.AddComponentParameter(14, "HideColorCode", IsActivityNameSelected);
                    itemBuilder.CloseComponent();
                };

                builder.OpenComponent<SuperChecklistContainer<ActivityInfo>>(6);
                builder.AddComponentParameter(7, "Title", "Activity Attribute Values");
                builder.AddComponentParameter(8, "Items", (IEnumerable<ActivityInfo>)Activities);
                builder.AddComponentParameter(9, "SelectedItems", SelectedActivities);
                builder.AddComponentParameter(10, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ActivityInfo>>(this, HandleOnSelectedActivitiesChanged));
                // ChildTemplate renders each entry as an ActivityInfoItem, showing or hiding its
                // color code according to IsActivityNameSelected.
                builder.AddAttribute(11, "ChildTemplate", childTemplate);
                builder.CloseComponent();
            }

            // The remove checkbox is always shown and writes straight into Filter.RemoveFilter.
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(15);
            builder.AddComponentParameter(16, "LabelText", "Remove selected cases");
            builder.AddComponentParameter(17, "Value", Filter.RemoveFilter);
            builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Filter.RemoveFilter = value; }));
            builder.CloseComponent();
        }
    }
}
