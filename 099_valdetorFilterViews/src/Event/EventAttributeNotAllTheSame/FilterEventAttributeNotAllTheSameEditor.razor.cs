/*
 * Edits the settings of a filter that works on one event column, validates them and reports the
 * result to its parent editor. On initialization SetDefaultValues builds a fresh filter and
 * validator and loads the allowed column names from the case view. When editing an existing block,
 * it also copies that block's column. ValidateInputSettings then checks the filter. The rendered
 * dropdown writes the user's choice into the same Filter object that GetFilter returns.
 * GetParameters separately summarizes any block's column under the label "Activity Attribute".
 */
using FluentValidation;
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

namespace valdetor.FilterViews.Event.EventAttributeNotAllTheSame
{
    public class FilterEventAttributeNotAllTheSameEditor : ValdetorFilterEditorBase
    {
        public FilterEventAttributesNotAllTheSame Filter { get; set; }
        public FilterEventAttributesNotAllTheSameValidator FilterValidator { get; set; }
        public List<string> EventColumns { get; set; }
        /// <summary>
        /// Order matters: validation reads the Filter and FilterValidator that SetDefaultValues
        /// creates. Any exception is passed to RaiseException rather than escaping the component
        /// lifecycle.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
                ValidateInputSettings();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// Completes at once without producing or changing any title.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The block may not be a FilterBlock, or may hold another filter type. In both cases the
        /// result is an empty dictionary, never null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            var filterBlock = block as FilterBlock;
            var filter = filterBlock?.Filter as FilterEventAttributesNotAllTheSame;
            if (filter != null)
            {
                return new Dictionary<string, object>()
                {
                    {"Activity Attribute", filter.EventColumnName }
                };
            }
            return new Dictionary<string, object>();
        }
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            Filter = new FilterEventAttributesNotAllTheSame();
            FilterValidator = new FilterEventAttributesNotAllTheSameValidator();
            EventColumns = FilterEventAttributesNotAllTheSame.GetValidEventColumnNames(EditorWrapper.CaseView).ToList();
            // In edit mode only the column name is carried over, so the editor changes its own new
            // filter instance rather than the existing block's.
            if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var filterBlock = EditorWrapper.ExistingBlock as FilterBlock;
                var filter = filterBlock.Filter as FilterEventAttributesNotAllTheSame;
                Filter.EventColumnName = filter.EventColumnName;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                var validatorResults = FilterValidator.Validate(Filter);
                if (!validatorResults.IsValid)
                {
                    // Messages are assigned only on failure.
                    ValidationErrorMessages = validatorResults.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                // The parent is notified on both outcomes, with the validity flag.
                NotifyParent(validatorResults.IsValid);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is drawn until SetDefaultValues has created both the column list and the
            // filter.
            if (EventColumns != null && Filter != null)
            {
                __builder.OpenComponent<ValdetorDropdownTextSingle>(0);
                __builder.AddComponentParameter(1, "LabelText", (object) "Activity Attribute");
                __builder.AddComponentParameter(2, "Items", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<string>>(EventColumns));
                __builder.AddComponentParameter(3, "SelectedItem", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Filter.EventColumnName));
                // The change callback only assigns the chosen name to Filter.EventColumnName,
                // which is the object GetFilter hands out.
                __builder.AddComponentParameter(4, "SelectedItemChanged", (object) global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>((object)this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>((object)this, __value => Filter.EventColumnName = __value, Filter.EventColumnName))));
                __builder.CloseComponent();
            }
        }
    }
}
