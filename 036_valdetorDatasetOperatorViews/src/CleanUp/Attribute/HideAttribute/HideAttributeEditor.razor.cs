/*
 * Edits a hide-attribute operator. On initialization it builds the list of column names the user
 * may pick from the case view's log. It then takes the operator from the editor wrapper, or
 * creates a new one that preselects the first selectable name. A select bound to AttributeName
 * writes each choice back to the wrapper as both the operator object and its serialized settings.
 * ValidateInputSettings runs the FluentValidation rules and reports pass or fail to the parent.
 */
namespace valdetor.DatasetOperatorViews.CleanUp.Attribute.HideAttribute
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using valdetor.BlockViews;
    using valdetor.Engine.EnrichmentAPI;
    using valdetor.Engine.Enrichment;
    using valdetor.Engine.Model.Super;
    using valdetor.Blazor.SimpleComponents;
    using FluentValidation;
    using FluentValidation.Results;
    using valdetor.Super.Components.Select;

    public class HideAttributeEditor : ValdetorDatasetOperatorEditorBase
    {
        protected override void OnInitialized()
        {
            try
            {
                this.Validator = new HideAttributeValidator();

                // The order matters here: SetOperator reads ValidAttributeNames, so
                // SetDefaultValuesOnInitialized must run first to fill it.
                this.SetDefaultValuesOnInitialized(this.DatasetOperatorEditorWrapper.CaseView);
                this.SetOperator(this.DatasetOperatorEditorWrapper.Operator);
            }
            catch (Exception ex)
            {
                // Any failure during setup is handed to RaiseException instead of escaping the
                // lifecycle method. Operator or ValidAttributeNames may then stay unset, and
                // BuildRenderTree renders nothing.
                this.RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            try
            {
                if (caseView != null)
                {
                    this.SetValidAttributeNames(caseView);
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list is made on each call, so messages from an earlier run do not
                // linger. NotifyParent receives true only when the validator produced no failures.
                this.ValidationErrorMessages = new List<string>();
                var validationResult = this.Validator.Validate(this.Operator);
                if (!validationResult.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
                }

                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        /// <summary>
        /// Stays null until a case view is supplied, and BuildRenderTree treats null as a reason to
        /// skip rendering.
        /// </summary>
        private IEnumerable<string> ValidAttributeNames { get; set; }

        private void SetValidAttributeNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var columns = caseView.Log.GetAllColumns();
                if (columns != null)
                {
                    // Keeps only stored, visible columns. It drops the case id, activity and time
                    // columns plus two fixed internal column names. For example, columns CaseId,
                    // Activity, Time, Resource and a hidden Cost leave just Resource.
                    this.ValidAttributeNames = columns.Where(c => c.IsCalculated == false && c.Hidden == false && c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName && c.ColumnName != caseView.Log.EventTable.ActivityColumnName && c.ColumnName != caseView.Log.EventTable.TimeColumnName && c.ColumnName != "InternalEventIndex" && c.ColumnName != "InternalCaseId").Select(c => c.ColumnName).ToList();
                }
            }
        }

        private void SetOperator(IEnrichmentOperator enrichmentOperator)
        {
            // An operator of another type, or none at all, comes out of the cast as null. It is
            // replaced by a new HideAttribute that preselects the first valid name, or null when
            // the list is empty. The new operator is not stored on the wrapper until the user
            // changes the selection.
            this.Operator = enrichmentOperator as HideAttribute;
            if (this.Operator == null)
            {
                this.Operator = new HideAttribute();
                this.Operator.AttributeName = this.ValidAttributeNames.FirstOrDefault();
            }
        }

        private HideAttribute Operator { get; set; }

        private HideAttributeValidator Validator { get; set; }

        private async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                // The operator object and its serialized settings string are both written to the
                // wrapper so the two stay in step. Unlike the max-length editor, no empty check is
                // made before assigning.
                this.Operator.AttributeName = value;
                this.DatasetOperatorEditorWrapper.Operator = this.Operator;
                this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
                
                await this.AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until both the operator and the option list exist. Each valid name
            // becomes one option of the select, and the chosen value flows into
            // HandleOnAttributeNameChanged.
            if (this.Operator != null && this.ValidAttributeNames != null)
            {
                builder.OpenElement(0, "div");
                builder.AddMarkupContent(1, "<span>Attribute Name</span>\r\n            ");
                builder.OpenComponent<SuperSelect<string>>(2);
                builder.AddComponentParameter(3, "Value", this.Operator.AttributeName);
                builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, this.HandleOnAttributeNameChanged));
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    foreach (var attributeName in this.ValidAttributeNames)
                    {
                        childBuilder.OpenElement(6, "option");
                        childBuilder.AddContent(7, attributeName);
                        childBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
