/*
 * Lets the user pick one activity value for a FilterActivityOnce from a table of valid values
 * built from the case view. OnInitialized runs SetDefaultValues first, which creates the filter,
 * loads the value table and, when editing, copies the existing block's value, so every later call
 * works on that Filter. The rendered select writes choices back through OnActivityValueChanged.
 * ValidateInputSettings checks the filter and reports the result to the parent. GetFilter hands
 * the filter back, and GetParameters reads the chosen value from a saved block.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Activity.ActivityOnce
{
    public class FilterActivityOnceEditor : ValdetorFilterEditorBase
    {
        private FilterActivityOnce Filter { get; set; }
        private FilterActivityOnceValidator FilterValidator { get; set; }
        private DataTable ActivityValues { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Any block that is not a FilterBlock holding a FilterActivityOnce yields null instead
            // of a dictionary.
            if (block is FilterBlock filterBlock && filterBlock.Filter is FilterActivityOnce filter)
            {
                return new Dictionary<string, object>
                {
                    { "Activity", filter.ActivityValue}
                };
            }
            return null;
        }

        private string GetActivityRowAsString(DataRow row)
        {
            try
            {
                // Column 2 is read as a fraction and scaled to a percent, e.g. "0.256" becomes
                // 25.6 and shows as "25.60%"; a parse failure or a short row is raised and the
                // option reads "Invalid Data".
                var percentValue = (double.Parse(row.ItemArray[2].ToString()) * 100);
                return $"{row.ItemArray[0]} | {row.ItemArray[1]} | {String.Format("{0:n2}%", percentValue)}";
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
            return "Invalid Data";
        }

        private void OnActivityValueChanged(string e)
        {
            try
            {
                // Null and empty input both become "", so the validator's NotEmpty rule rejects
                // either one.
                if (!String.IsNullOrEmpty(e))
                {
                    Filter.ActivityValue = e;
                }
                else
                {
                    Filter.ActivityValue = "";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(Engine.Model.Super.SuperCaseView caseView)
        {
            this.Filter = new FilterActivityOnce();
            // The valid values come from the wrapper's case view, not from the caseView argument.
            this.ActivityValues = FilterActivityOnce.GetValidActivityValues(this.EditorWrapper.CaseView);
            this.FilterValidator = new FilterActivityOnceValidator();

            switch (this.EditorWrapper.SettingsViewState)
            {
                case BlockViews.ESettingsViewState.Add:
                    this.Filter.ActivityValue = "";
                   
                    break;

                case BlockViews.ESettingsViewState.Edit:
                    // Edit mode needs the existing block to be a FilterBlock holding a
                    // FilterActivityOnce; anything else throws, and OnInitialized passes that to
                    // RaiseException.
                    var filter = (this.EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterActivityOnce;

                    this.Filter.ActivityValue = filter.ActivityValue;
                    // The copied value goes through the same handler the select uses, so a loaded
                    // value is normalized the same way as a picked one.
                    OnActivityValueChanged(this.Filter.ActivityValue.ToString());

                    break;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var validator = this.FilterValidator.Validate(this.Filter);

                if (!validator.IsValid)
                {
                    // Messages are replaced only when validation fails; the parent gets the result
                    // in both branches.
                    this.ValidationErrorMessages = validator.Errors.Select(failure => failure.ErrorMessage).ToList();

                    this.NotifyParent(validator.IsValid);
                }
                else
                {
                    this.NotifyParent(validator.IsValid);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
           
        }

        protected override IFilter GetFilter()
        {
            return this.Filter;
        }

        /// <summary>
        /// No title is generated for this filter, and the task completes at once.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until the value table has loaded, so a failure in SetDefaultValues
            // leaves the editor empty.
            if (this.ActivityValues != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<label for=\"columnName\">Activity Value</label>");
                builder.OpenComponent<SuperSelect<object>>(2);
                builder.AddComponentParameter(3, "Id", "columnName");
                builder.AddComponentParameter(4, "Value", this.Filter.ActivityValue);
                // Selections flow back into Filter.ActivityValue, which is the value that
                // validation and GetFilter later see.
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, OnActivityValueChanged));
                builder.AddComponentParameter(6, "ValueField", "Value");
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                {
                    foreach (DataRow row in this.ActivityValues.Rows)
                    {
                        content.OpenElement(8, "option");
                        // Each option's value is the row's first column, while its label shows the
                        // first three columns.
                        content.AddAttribute(9, "value", row.ItemArray[0]);
                        content.AddContent(10, GetActivityRowAsString(row));
                        content.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
