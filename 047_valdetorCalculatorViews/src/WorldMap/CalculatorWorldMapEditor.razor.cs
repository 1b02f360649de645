/*
 * Backs the editor for a world-map calculator: on initialization it creates a new calculator and
 * validator, then fills it from the saved block when editing and builds the option lists from the
 * case view. ValidateInputSettings runs the validator against that calculator and tells the parent
 * whether it passed, and GetCalculator hands the same instance on. GetParameters works from a
 * saved block instead and turns its calculator's settings into labelled values for display. The
 * map-level options depend on which country, state and city attributes are set, so they are
 * rebuilt whenever those attributes or the function change.
 */
namespace valdetor.CalculatorViews.WorldMap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using FluentValidation.Results;
    using Microsoft.AspNetCore.Components;
    using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
    using valdetor.BlockViews;
    using valdetor.Engine.FilterAndCalculator.Calculator;
    using valdetor.Engine.FilterAndCalculator.Calculator.Maps;
    using valdetor.Engine.Model.Super;
    using valdetor.Engine.SuperMath;


    public partial class CalculatorWorldMapEditor : ValdetorCalculatorEditorBase
    {
        private CalculatorWorldMap Calculator { get; set; }

        private CalculatorWorldMapValidator Validator { get; set; }

        public List<SuperColumn> ValidGPSColumns { get; private set; }

        public List<SuperColumn> ValidNames { get; private set; }

        public List<MapLevelEnum> ValidMapLevelEnums { get; private set; }

        public List<EnumAggregateFunction> ValidFunctions { get; private set; }

        public List<TimeSpanDurationTypeEnum> ValidTimespanDuration { get; private set; }

        public List<SuperColumn> ValidValueAttributes { get; private set; }

        public ValdetorDropdownEnumSingle<MapLevelEnum> MapLevelDropdownRef { get; set; }

        /// <summary>
        /// The calculator is created before SetDefaultValues runs, because that method copies into
        /// it and the map-level list reads its attributes.
        /// </summary>
        protected override void OnInitialized()
        {
            this.Calculator = new CalculatorWorldMap();
            this.Validator = new CalculatorWorldMapValidator();
            this.SetDefaultValues(EditorWrapper.CaseView);
        }

        /// <summary>
        /// Completes at once without generating a title.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// In Edit state each setting is copied from the saved block's calculator into the new
        /// instance, so edits go to the copy and not to the saved calculator. Any exception raised
        /// here, during the copy or while building the lists, is passed to RaiseException and does
        /// not propagate.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                if (this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    var existingBlock = this.EditorWrapper.ExistingBlock as valdetor.Engine.Blocks.CalculatorBlock;
                    var existingCalculator = existingBlock.Calculator as CalculatorWorldMap;
                    this.Calculator.LatitudeAttribute = existingCalculator.LatitudeAttribute;
                    this.Calculator.LongitudeAttribute = existingCalculator.LongitudeAttribute;
                    this.Calculator.NameAttribute = existingCalculator.NameAttribute;
                    this.Calculator.CountryAttribute = existingCalculator.CountryAttribute;
                    this.Calculator.StateAttribute = existingCalculator.StateAttribute;
                    this.Calculator.CityAttribute = existingCalculator.CityAttribute;
                    this.Calculator.SelectedMapLevel = existingCalculator.SelectedMapLevel;
                    this.Calculator.Function = existingCalculator.Function;
                    this.Calculator.ValueAttribute = existingCalculator.ValueAttribute;
                    this.Calculator.TimespanAggregateDurationType = existingCalculator.TimespanAggregateDurationType;
                }

                // The column lists come from the case view, while ValidFunctions holds every
                // member of the aggregate-function enum.
                this.ValidGPSColumns = CalculatorWorldMap.GetValidGPSSuperColumns(caseView).ToList();
                this.ValidNames = CalculatorWorldMap.GetValidNameAttributesSuperColumns(caseView).ToList();
                this.ValidFunctions = Enum.GetValues(typeof(EnumAggregateFunction)).Cast<EnumAggregateFunction>().ToList();

                this.ValidValueAttributes = CalculatorWorldMap.GetValidValueSuperColumns(caseView).ToList();

                // Map levels are built after the copy above, so in Edit state they reflect the
                // saved country, state and city attributes.
                this.SetValidTimespanDuration();
                this.SetValidMapLevelEnums();
            }
            catch (Exception e)
            {
                this.RaiseException(e);
            }
        }

        /// <summary>
        /// The message list is replaced on each call, so errors from an earlier run do not linger.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                this.ValidationErrorMessages = new List<string>();
                var valRes = this.Validator.Validate(this.Calculator);

                if (!valRes.IsValid)
                {
                    this.ValidationErrorMessages.AddRange(valRes.Errors.Select(failure => failure.ErrorMessage));
                }

                // The parent gets true only when there are no messages. For example, two validator
                // failures give two messages and false.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception e)
            {
                this.RaiseException(e);
            }
        }

        protected override object GetCalculator()
        {
            // Throws if the calculator has not been created yet, which happens in OnInitialized.
            ArgumentNullException.ThrowIfNull(this.Calculator, nameof(this.Calculator));
            return this.Calculator;
        }

        /// <summary>
        /// Works on the block passed in, not on this editor's calculator. An empty dictionary is
        /// returned when the block is not a calculator block holding a world-map calculator, or
        /// when an exception was raised.
        /// </summary>
        public override Dictionary<string, object> GetParameters(valdetor.Engine.Blocks.BaseBlock block)
        {
            try
            {
                if (block is valdetor.Engine.Blocks.CalculatorBlock calcBlock && calcBlock.Calculator is CalculatorWorldMap calc)
                {
                    // Latitude and longitude are always listed, while the other attributes appear
                    // only when non-empty.
                    var parameters = new Dictionary<string, object>
                    {
                        { "Latitude", this.GetAttributeDisplayName(calc.LatitudeAttribute, block) },
                        { "Longitude", this.GetAttributeDisplayName(calc.LongitudeAttribute, block) },
                    };

                    if (!string.IsNullOrEmpty(calc.NameAttribute))
                    {
                        parameters.Add("Name", this.GetAttributeDisplayName(calc.NameAttribute, block));
                    }

                    if (!string.IsNullOrEmpty(calc.CountryAttribute))
                    {
                        parameters.Add("Country", this.GetAttributeDisplayName(calc.CountryAttribute, block));
                    }

                    // City takes precedence over State. With both set, only "City" is added, and
                    // "State" appears only when City is empty.
                    if (!string.IsNullOrEmpty(calc.CityAttribute))
                    {
                        parameters.Add("City", this.GetAttributeDisplayName(calc.CityAttribute, block));
                    }
                    else if (!string.IsNullOrEmpty(calc.StateAttribute))
                    {
                        parameters.Add("State", this.GetAttributeDisplayName(calc.StateAttribute, block));
                    }

                    parameters.Add("Function", calc.Function);
                    // Value and Timespan Duration are listed only for functions other than Count
                    // and only when a value attribute is set. Value is the raw attribute, not its
                    // display name.
                    if (IsValueAttributeUsed(calc))
                    {
                        if (!string.IsNullOrEmpty(calc.ValueAttribute))
                        {
                            parameters.Add("Value", calc.ValueAttribute);
                            parameters.Add("Timespan Duration", calc.TimespanAggregateDurationType);
                        }
                    }

                    return parameters;
                }
            }
            catch (Exception e)
            {
                this.RaiseException(e);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Count needs no value column, while every other function does.
        /// </summary>
        private bool IsValueAttributeUsed(CalculatorWorldMap calculator)
        {
            return calculator.Function != EnumAggregateFunction.Count;
        }

        private void SetValidMapLevelEnums()
        {
            // The list is cleared and a re-render is requested before the new options are built,
            // and another re-render follows once they are complete.
            this.ValidMapLevelEnums = null;
            this.StateHasChanged();

            // World and Region are always offered, and each attribute level is added only when its
            // attribute is not blank. For example, with Country and City set, the options are
            // World, Region, Country and City.
            this.ValidMapLevelEnums = new List<MapLevelEnum>()
            {
                MapLevelEnum.World,
                MapLevelEnum.Region,
            };
            if (!string.IsNullOrWhiteSpace(this.Calculator.CountryAttribute))
            {
                this.ValidMapLevelEnums.Add(MapLevelEnum.Country);
            }

            if (!string.IsNullOrWhiteSpace(this.Calculator.StateAttribute))
            {
                this.ValidMapLevelEnums.Add(MapLevelEnum.State);
            }

            if (!string.IsNullOrWhiteSpace(this.Calculator.CityAttribute))
            {
                this.ValidMapLevelEnums.Add(MapLevelEnum.City);
            }

            this.StateHasChanged();
        }

        private void SetValidTimespanDuration()
        {
            // A fixed set of seven units, from milliseconds to months.
            this.ValidTimespanDuration = new List<TimeSpanDurationTypeEnum>()
            {
                TimeSpanDurationTypeEnum.Milliseconds,
                TimeSpanDurationTypeEnum.Seconds,
                TimeSpanDurationTypeEnum.Minutes,
                TimeSpanDurationTypeEnum.Hours,
                TimeSpanDurationTypeEnum.Days,
                TimeSpanDurationTypeEnum.Weeks,
                TimeSpanDurationTypeEnum.Months,
            };
        }

        /// <summary>
        /// Changing any of the three location attributes can add or remove a map level, so the
        /// options are rebuilt.
        /// </summary>
        private void HandleOnCountryStateCityAttributeChanged()
        {
            this.SetValidMapLevelEnums();
        }

        private void HandleOnFunctionChanged()
        {
            // Switching to Count clears the value column, so a column chosen earlier is not kept
            // with a function that does not use it.
            if (this.Calculator.Function == EnumAggregateFunction.Count)
            {
                this.Calculator.ValueAttribute = null;
            }
        }
    }
}
