/*
 * Lets the user pick the single event column name this filter needs, from the columns the case
 * view reports as valid. In Edit mode the name is copied from the existing block. Validation runs
 * right after initialization, so the parent learns straight away whether the starting state is
 * valid. GetFilter hands the same Filter instance on to the caller.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Event.EventAttributesMustAllBeTheSame
{
    public class FilterEventAttributesMustAllBeTheSameEditor : ValdetorFilterEditorBase
    {
        public FilterEventAttributesMustAllBeTheSame Filter { get; set; }
        public FilterEventAttributesMustAllBeTheSameValidator FilterValidator { get; set; }
        public List<string> EventColumns { get; set; }

        /// <summary>
        /// In Add mode the column name starts empty, so the first validation fails and the parent
        /// is notified with false at once.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
                ValidateInputSettings();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Blocks of any other kind yield an empty dictionary, not null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var filter = (block as FilterBlock)?.Filter as FilterEventAttributesMustAllBeTheSame;

            if (filter != null)
            {
                return new Dictionary<string, object>
                {
                    { "Activity Attribute", filter.EventColumnName }
                };
            }

            return new Dictionary<string, object>();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterEventAttributesMustAllBeTheSame();
            FilterValidator = new FilterEventAttributesMustAllBeTheSameValidator();
            // ToList throws if GetValidEventColumnNames returns null. OnInitialized catches that
            // and passes it to RaiseException.
            EventColumns = FilterEventAttributesMustAllBeTheSame.GetValidEventColumnNames(EditorWrapper.CaseView).ToList();

            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var f = (EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterEventAttributesMustAllBeTheSame;
                Filter.EventColumnName = f.EventColumnName;
            }
        }

        /// <summary>
        /// Error messages are assigned only when validation fails; NotifyParent always receives the
        /// result.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationResult results = FilterValidator.Validate(Filter);

                if (!results.IsValid)
                {
                    ValidationErrorMessages = results.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(results.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Nothing renders until both the column list and Filter exist.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (EventColumns != null && Filter != null)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Activity Attribute");
                builder.AddComponentParameter(2, "Items", EventColumns);
                builder.AddComponentParameter(3, "SelectedItem", Filter.EventColumnName);
                // The chosen column is written straight into Filter; validation is not rerun here.
                builder.AddComponentParameter(4, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => Filter.EventColumnName = value));
                builder.CloseComponent();
            }
        }
    }
}
