/*
 * Backs the editor for an operator that divides one column by another into a new attribute. On
 * initialization it takes the wrapper's operator, or a fresh one, and restores its filters. When a
 * numerator column is already set and still present, it also recovers the source and fills both
 * column lists. Each change handler writes the user's edit into the operator and calls
 * SaveOperator, which pushes the operator and its serialized settings back to the wrapper before
 * the title is regenerated. Picking a source clears both column choices and recomputes the lists,
 * and validation runs the FluentValidation rules and reports pass or fail to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.DivideAttributes
{
    /// <summary>
    /// For the DivideAttributes Operator -
    /// Divide one attriubte by another attribute and create a new attribute
    /// </summary>
    public partial class DivideAttributesEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Operator under edit, shared by every handler and copied into the wrapper by
        /// SaveOperator.
        /// </summary>
        private OperatorDivideAtributes Operator { get; set; }
        private DivideAttributesValidator Validator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        public List<string> ValidNumeratorColumnNames { get; set; }
        public List<string> ValidDenominatorColumnNames { get; set; }
        /// <summary>
        /// Filled from every SourceEnum member for the source selector.
        /// </summary>
        public List<SourceEnum> ValidSources { get; set; }
        /// <summary>
        /// Null until the user picks a source or it is recovered from the saved numerator column,
        /// and while null the attribute selectors are disabled.
        /// </summary>
        public SourceEnum? SelectedSource { get; set; }


        /// <summary>
        /// Called by the Blazor FX when the component is first created
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // Failures during setup go to RaiseException instead of escaping the lifecycle
                // method.
                this.SetDefaultValuesOnInitialized( this.DatasetOperatorEditorWrapper.CaseView );
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Called by the wrapper when the caseView is provided
        /// </summary>
        /// <param name="caseView">The current case view</param>
        protected override void SetDefaultValuesOnInitialized( SuperCaseView caseView )
        {
            this.ValidSources = System.Enum.GetValues( typeof( SourceEnum ) ).Cast<SourceEnum>().ToList();

            this.FilterList = new SuperFilterList();
            this.Validator = new DivideAttributesValidator();

            // The as-cast yields null when the wrapper holds no operator or one of another type,
            // and a default operator is then used.
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorDivideAtributes;
            if ( this.Operator == null )
                this.Operator = new OperatorDivideAtributes();

            if ( this.Operator.FilterList != null )
            {
                // load the current filters
                this.FilterList.LoadSettingsFromText( this.Operator.FilterListSettings );
            }

            // The source is recovered only when the saved numerator still exists in the case view;
            // otherwise SelectedSource stays null and the column lists stay unset.
            if ( !string.IsNullOrEmpty( this.Operator.NumeratorColumnName ) && caseView.HasColumn( this.Operator.NumeratorColumnName ) )
            {
                var currentSuperColumn = caseView.Log.GetColumn( this.Operator.NumeratorColumnName );

                // Taking the source from the numerator's column makes the rebuilt lists contain
                // the saved choice.
                this.SelectedSource = currentSuperColumn.Source;
                this.SetValidNumeratorColumns();
                this.SetValidDenominatorColumns();
            }
        }

        /// <summary>
        /// Validate the settings enetered by the user
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list on each call keeps messages from an earlier validation from piling
                // up.
                this.ValidationErrorMessages = new List<string>();
                var result = this.Validator.Validate( this.Operator );
                if ( !result.IsValid )
                {
                    this.ValidationErrorMessages.AddRange( result.Errors.Select( failure => failure.ErrorMessage ) );
                }

                // The parent is told the settings are valid only when no message was collected.
                this.NotifyParent( !this.ValidationErrorMessages.Any() );
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        private void SetValidNumeratorColumns()
        {
            // Keeps only the column names that GetValidAttributes returns for the current case
            // view and selected source.
            this.ValidNumeratorColumnNames = OperatorDivideAtributes.GetValidAttributes( this.DatasetOperatorEditorWrapper.CaseView, this.SelectedSource ).Select( c => c.ColumnName ).ToList();
        }

        private void SetValidDenominatorColumns()
        {
            // Runs the same query as the numerator list, so both lists hold the same names.
            this.ValidDenominatorColumnNames = OperatorDivideAtributes.GetValidAttributes( this.DatasetOperatorEditorWrapper.CaseView, this.SelectedSource ).Select( c => c.ColumnName ).ToList();
        }

        private void SaveOperator()
        {
            // The wrapper receives both the live object and its string form.
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Handles the event when the FilterList value changes
        /// </summary>
        /// <param name="filterList">List Filters selected</param>
        /// <returns></returns>
        private async Task HandleOnFilterListChanged( SuperFilterList filterList )
        {
            try
            {
                this.FilterList = filterList;
                // The filters are put on the operator before saving, so the serialized settings
                // include them.
                this.Operator.FilterList = this.FilterList;
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        private async Task HandleOnSourceChanged( string value )
        {
            try
            {
                // A value that does not parse as a SourceEnum member is ignored and the prior
                // state is kept.
                if ( Enum.TryParse( value, out SourceEnum selectedSource ) )
                {
                    this.SelectedSource = selectedSource;
                    // Earlier column choices are cleared because they may not be among the new
                    // source's columns.
                    this.Operator.NumeratorColumnName = null;
                    this.Operator.DenominatorColumnName = null;
                    this.SetValidNumeratorColumns();
                    this.SetValidDenominatorColumns();

                    // Yields for a millisecond, then requests a re-render on the component's
                    // dispatcher so the selectors show the recomputed lists.
                    await Task.Delay( 1 );
                    await this.InvokeAsync( this.StateHasChanged );
                }
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Handles the event when the numerator attribute changes
        /// </summary>
        /// <param name="args">Event args</param>
        /// <returns></returns>
        private async Task HandleOnNumeratorColumnNameChanged( ChangeEventArgs args )
        {
            try
            {
                // A null args or null value interpolates to an empty string, which the validator's
                // NotEmpty rule rejects.
                this.Operator.NumeratorColumnName = $"{args?.Value}";
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Handlesthe event when the denominator attribute changes
        /// </summary>
        /// <param name="args">Event Args</param>
        /// <returns></returns>
        private async Task HandleOnDenominatorColumnNameChanged( ChangeEventArgs args )
        {
            try
            {
                this.Operator.DenominatorColumnName = $"{args?.Value}";
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Handles the event when the mult factor gets changed
        /// </summary>
        /// <param name="args">Event args</param>
        /// <returns></returns>
        private async Task HandleOnMultFactorChanged( ChangeEventArgs args )
        {
            try
            {
                // Null or unparseable input leaves MultFactor unchanged and saves nothing; for
                // example "2.5" sets 2.5, while "abc" is ignored. double.TryParse uses the current
                // culture's number format.
                if ( args != null && args.Value != null )
                {
                    if ( double.TryParse( $"{args.Value}", out double multFactor ) )
                    {
                        this.Operator.MultFactor = multFactor;
                        this.SaveOperator();
                        await this.AutoGenerateTitle();
                    }
                }
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Called when the user changes the new attribute name value
        /// </summary>
        /// <param name="args">Change Event Args</param>
        private async Task HandleOnNewAttributeNameChanged( ChangeEventArgs args )
        {
            try
            {
                // Stores the name for the new attribute, then saves and regenerates the title like
                // the other handlers.
                this.Operator.NewAttributeName = $"{args.Value}";
                this.SaveOperator();
                await this.AutoGenerateTitle();
            }
            catch ( Exception error )
            {
                this.RaiseException( error );
            }
        }

        /// <summary>
        /// Checks whether the attribute selector gets disabled or not
        /// </summary>
        /// <returns></returns>
        private bool IsAttributeSelectorDisabled()
        {
            // The column selectors stay disabled until a source has been chosen.
            return this.SelectedSource == null;
        }
    }
}
