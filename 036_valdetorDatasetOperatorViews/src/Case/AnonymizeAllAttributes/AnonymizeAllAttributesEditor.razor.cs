/*
 * Blazor editor logic for an operator that anonymizes a chosen set of attributes. On
 * initialization it builds the selectable attribute names from the case view and takes the
 * operator from the editor wrapper, or creates one. Each selection change writes the names into
 * the operator and stores both the operator and its serialized settings on the wrapper. Exceptions
 * are routed to RaiseException instead of propagating.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#nullable enable
namespace valdetor.DatasetOperatorViews.Case.AnonymizeAllAttributes
{
    public partial class AnonymizeAllAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorAnonymizeAllAttributes? Operator { get; set; }

        public List<string>? ValidAttributeNames { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView!);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Must run before HandleOnAttributeNamesChanged, which dereferences Operator with the
        /// null-forgiving operator.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            ValidAttributeNames = OperatorAnonymizeAllAttributes.GetValidAttributeName(caseView).Select(c => c.ColumnName!).ToList();

            Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorAnonymizeAllAttributes;

            // The `as` cast also yields null when the wrapper holds an operator of another type,
            // so that case gets a fresh operator too.
            if (Operator == null)
            {
                Operator = new OperatorAnonymizeAllAttributes();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Reports valid unconditionally; no setting is checked here.
                base.NotifyParent(true);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            // Settings are serialized from the same instance just assigned, so the wrapper's
            // operator and settings string stay in step.
            this.DatasetOperatorEditorWrapper.Settings = this.Operator!.SaveSettingsToString();
        }

        private async Task HandleOnAttributeNamesChanged(string[] value)
        {
            try
            {
                Operator!.AttributeNames = value;
                SaveOperator();
                // The title is regenerated only after the new names have been saved.
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
}
#nullable restore
