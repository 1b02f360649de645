/*
 * Fills one list with descriptors that tie each enrichment operator's engine Type to the editor
 * Type that configures it and a display Type, along with name, text, category and block type. The
 * constructor creates the list and hands it to six private methods in a fixed order. Each method
 * only appends object-initialiser entries, so Data holds them in exactly the order they are
 * written. No method reads or checks what another added, and nothing removes duplicates. Every
 * entry uses GenericEnrichmentOperatorDisplay as ViewType and sets OperatorName to the simple name
 * of OperatorType. Hidden, UsageFrequencyPercent and BlockViewAccess are set on only a few
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.BlockViews;
using valdetor.Studio.Types;

namespace valdetor.DatasetOperatorViews
{
	/// <summary>
	/// Catalogue of enrichment operators offered in the studio. Each ValdetorViewMapper ties an
	/// engine operator type to the editor component that configures it and the view that displays
	/// it, along with category, description, block type and visibility. The whole catalogue is
	/// built once, in the constructor, and is read through Data.
	/// </summary>
	public class ValdetorViewMapperList : IValdetorViewMapperList
	{
		/// <summary>
		/// Get-only, so the list reference is fixed once the constructor assigns it. Within this
		/// class, entries are added only during construction and are never removed or reordered
		/// afterwards.
		/// </summary>
		public List<ValdetorViewMapper> Data { get; }

		/// <summary>
		/// Runs the six Add methods one after another on the same list. Swapping two calls changes
		/// only where their entries appear in Data, because no entry in the shown code refers to
		/// another.
		/// </summary>
		public ValdetorViewMapperList()
		{
			// The list must exist before any Add method runs. Each method calls data.Add directly,
			// so a null list would make the first call throw NullReferenceException.
			Data = new List<ValdetorViewMapper>();
			// Case-level enrichments. Almost all of them use EBlockType.EnrichmentAttributesBlockType; Categorize Duration
			// is the exception and uses EBlockType.EnrichmentPerformanceBlockType.
			AddCaseOperators(Data);
			// Conformance checks. All of them use EBlockType.EnrichmentConformanceBlockType and have no Category.
			AddConformanceOperators(Data);
			// Duration categorisation operators. All of them use EBlockType.EnrichmentPerformanceBlockType, the
			// same block type as Categorize Duration among the case operators.
			AddConPerfromanceOperators(Data);
			// The methods group entries only for readability. The block an entry belongs to comes
			// from its own BlockType, not from the method that adds it. Several entries added here
			// and in the event and activity methods use EBlockType.EnrichmentAttributesBlockType.
			AddCleanUpOperators(Data);
			// Adds two entries, both with Category Time and with editors from the EventAttribute
			// namespace.
			AddEventOperators(Data);
			// Adds the largest mixed group: twenty entries over three block types. Ten use
			// EnrichmentActivitiesBlockType, eight use EnrichmentAttributesBlockType and two use
			// EnrichmentCleanUpBlockType. It is the only method that uses
			// EnrichmentActivitiesBlockType at all.
			AddActivityOperators(Data);
		}

		/// <summary>
		/// Adds the case level operators for the block view
		/// </summary>
		/// <param name="data">List of mappers for the Case enrichment editors</param>
		private void AddCaseOperators( List<ValdetorViewMapper> data)
		{
			// First entry in Data. Its engine type comes from Engine.DatasetOperators.Attribute
			// rather than Engine.Enrichment. Because typeof names the type in full, moving or
			// renaming that type breaks compilation of this file.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Case Completed",
				Description = "Creates 'Case Completed' attribute whose value is TRUE if a milestone activity appears anywhere in the case.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseCompleted",
				OperatorType = typeof( valdetor.Engine.DatasetOperators.Attribute.OperatorCaseCompleted ),
				EditorType = typeof( Case.Logical.CaseCompletedEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Pairs the engine classifier with an editor from the Case.Anomaly namespace. The
			// Alpha tag exists only in DisplayName; no property on the mapper records it, and the
			// entry is not Hidden.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Variant Classification (Alpha)",
				Description = "Classifies process variants as good or anomalous based on conformance to user-selected 'good' variants.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorVariantClassification",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorVariantClassification ),
				EditorType = typeof( Case.Anomaly.VariantClassificationEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// One of six entries that set UsageFrequencyPercent. The six values are 1.0, 0.99,
			// 0.98, 0.97, 0.96 and 0.95, each used once, and this entry has 0.97. Every other
			// entry leaves the property unset.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Group Attribute Values",
				Description = "Allows to group several values of a selected attribute into one category.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseGroup",
				OperatorType = typeof( valdetor.Engine.DatasetOperators.Attribute.OperatorCaseGroup ),
				EditorType = typeof( Case.Logical.CaseGroupEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 0.97,
			} );

			// Has 1.0, the highest UsageFrequencyPercent in the catalogue. Category Time is shared
			// with the other duration and date entries spread over the case, clean-up and event
			// methods.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Duration Between Two Activities",
				Description = "Calculates duration between two selected activities.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDurationBetweenActivities",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDurationBetweenActivities ),
				EditorType = typeof( Case.DurationBetweenActivities.DurationBetweenActivitiesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 1.0,
			} );

			// OperatorName has no Operator prefix because it copies the engine type name
			// CaseRepresentativeAttribute exactly, as every entry does. UsageFrequencyPercent is
			// 0.99, second only to Duration Between Two Activities.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Representative Case Attribute",
				Description = "Allows to define a representative case attribute for a selected event attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "CaseRepresentativeAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.CaseRepresentativeAttribute ),
				EditorType = typeof( Case.RepresentativeAttribute.CaseRepresentativeAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 0.99,
			} );

			// Hidden is true. Only three entries set it: this one, Event Order Algorithm in the
			// clean-up method and Remove Activity in the activity method. The entry still carries
			// full operator, editor and view types like any visible entry.
			data.Add( new ValdetorViewMapper()
			{
				Hidden = true,
				Category = "Statistics",
				DisplayName = "Count Activities",
				Description = "Counts the number of executions of selected activities in a case.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCountActivities",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorCountActivities ),
				EditorType = typeof( Case.CountActivities.CountActivitiesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Statistics entry with its own editor in Case.EventCount. Unlike Count Activities
			// just above, it does not set Hidden.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Event Count",
				Description = "Counts the number of events in each case after a filter has been applied.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorEventCount",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorEventCount ),
				EditorType = typeof( Case.EventCount.EventCountEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The editor comes from Case.MaxValue on the view side and the operator from
			// Engine.Enrichment on the engine side. This mapper is the only place in the file
			// where the two are joined.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Max Value",
				Description = "Creates an attribute with the maximum value of a selected event attribute in a case.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorMaxValue",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorMaxValue ),
				EditorType = typeof( Case.MaxValue.OperatorMaxValueEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The generic editor is written here with its fully qualified name. Inside namespace
			// valdetor.DatasetOperatorViews this names the same type as the shorter
			// Generic.GenericEnrichmentOperatorEditor used by other entries.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Case Cost",
				Description = "Sums activity costs for all events in a case into a case-level cost attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseCost",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorCaseCost ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// DisplayName and OperatorName use different wording. DisplayName is free text, while
			// OperatorName follows the engine type OperatorCaseCategoryAttribute from
			// Operators.Case.Lookup.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Combine Boolean Attributes",
				Description = "Creates an attribute whose value is a concatenation of selected Boolean attribute names whose value is TRUE.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseCategoryAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Lookup.OperatorCaseCategoryAttribute ),
				EditorType = typeof( Case.Lookup.CaseCategoryAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// First of the two entries in Category Logic; Negate is the other. Both read Boolean
			// attributes and write a new one, and each has a dedicated editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Logic",
				DisplayName = "Logical OR",
				Description = "Creates an attribute whose value is TRUE if any of the selected Boolean attributes is TRUE.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorOrCaseAtributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorOrCaseAtributes ),
				EditorType = typeof( Case.Or_Case.OperatorOrCaseAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Second Logic entry. It acts on a single selected attribute, while Logical OR
			// combines several, so the two use separate editors.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Logic",
				DisplayName = "Negate",
				Description = "Negates values of a selected boolean attribute and stores the result in a new attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorNegateCaseAtribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorNegateCaseAtribute ),
				EditorType = typeof( Case.NegateCaseAttribute.OperatorNegateCaseAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Starts the Comparison category in this method. Comparison entries also appear in the
			// clean-up method: 2 Way Match, Compare Multiple Case Attributes and Event Order
			// Algorithm.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Comparison",
				DisplayName = "Attribute Changes in a Case",
				Description = "For each event attribute, creates a case attribute which indicates whether there were value changes in a case.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorEventChanges",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorEventChanges ),
				EditorType = typeof( Case.EventChanges.EventChangesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its editor lives in Case.TwoActivityChanges. Like most case entries with a dedicated
			// editor, it has a namespace of its own.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Comparison",
				DisplayName = "Attribute Changes between two Activities",
				Description = "Creates an attribute which indicates whether the value of a selected event attribute changed between two selected activities.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorTwoActivityChanges",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorTwoActivityChanges ),
				EditorType = typeof( Case.TwoActivityChanges.TwoActivityChangesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its engine type comes from Engine.DatasetOperators.Attribute, like Case Completed
			// and Group Attribute Values. The multi-attribute comparison in the clean-up method
			// uses the same namespace but the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Comparison",
				DisplayName = "Compare Case Attributes",
				Description = "Creates an attribute which indicates whether two selected case attributes have the same value.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseCompareAttributes",
				OperatorType = typeof( valdetor.Engine.DatasetOperators.Attribute.OperatorCaseCompareAttributes ),
				EditorType = typeof( Case.CaseCompareAttributes.CaseCompareAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Category is null, so this entry does not belong to any of the named categories. It
			// uses EBlockType.EnrichmentPerformanceBlockType instead of Case, which places it with the duration
			// categorisation operators.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Categorize Duration",
				Description = "Creates duration categories for a selected duration attribute (e.g., one can label cases as fast or slow based on their duration).",
				BlockType = EBlockType.EnrichmentPerformanceBlockType,
				OperatorName = "OperatorDurationCategorization",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDurationCategorization ),
				EditorType = typeof( Case.DurationCategorization.DurationCategorizationEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Shares the Case.DurationFromAttributeToActivity editor namespace with the next
			// entry. The two editor types differ, so each operator keeps its own editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Duration Between an Attribute and an Activity",
				Description = "Calculates duration between a selected case attribute and a selected activity.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDurationFromAttributeToActivity",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDurationFromAttributeToActivity ),
				EditorType = typeof( Case.DurationFromAttributeToActivity.DurationFromAttributeToActivityEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );


			// Second user of the Case.DurationFromAttributeToActivity editor namespace. The
			// description speaks of an event attribute, yet BlockType is
			// EnrichmentAttributesBlockType, because block type is set per entry and not by the
			// kind of attribute produced.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Durations Between a Case Attribute and Activity Times",
				Description = "Creates a new event attribute for each event, indicating the duration between a selected case attribute and the event's Activity Time.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDurationFromCaseAttributeToActivityTimes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDurationFromCaseAttributeToActivityTimes ),
				EditorType = typeof( Case.DurationFromAttributeToActivity.DurationFromCaseAttributeToActivityTimesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );


			// OperatorName keeps the V1 suffix because it follows the engine type name exactly. A
			// dedicated RegressionPredictor editor configures it.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Predict Value",
				Description = "Predicts a value of a selected numerical attribute based on selected criteria.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorRegressionPredictorV1",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorRegressionPredictorV1),
				EditorType = typeof( Case.RegressionPredictor.RegressionPredictorEditor),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Configured through the generic editor rather than a dedicated one. As with Variant
			// Classification, the Alpha tag lives only in DisplayName.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Predict Remaining Time (ML) (Alpha)",
				Description = "Predicts remaining time for running cases using ML.NET FastForest with PM4Py-style prefix-based features including activity one-hot encoding, time-since-first-occurrence, and bi-grams.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorPredictedRemainingTimeML",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Shares Category, block type, editor and view with the previous entry. The two differ
			// only in name, description and operator type.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Statistics",
				DisplayName = "Predict Remaining Time (Statistical) (Alpha)",
				Description = "Predicts remaining time for running cases using statistical analysis of completed cases based on activity and position.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorPredictedRemainingTimeStatistical",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeStatistical ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );



			// First of two current-time duration entries. Each has a dedicated editor in a
			// namespace named after it.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Duration Between an Attribute and Current Time",
				Description = "Calculates duration between a selected attribute and current time.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorTimeDifferenceFromCurrentTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorTimeDifferenceFromCurrentTime ),
				EditorType = typeof( Case.TimeDifferenceFromCurrentTime.TimeDifferenceFromCurrentTimeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Counterpart of the previous entry: it starts from a selected activity instead of an
			// attribute, and uses its own editor namespace.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Duration Between an Activity and Current Time",
				Description = "Calculates duration between a selected activity and current time.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorTimeDifferenceFromActivityToCurrentTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorTimeDifferenceFromActivityToCurrentTime ),
				EditorType = typeof( Case.TimeDifferenceFromActivityToCurrentTime.TimeDifferenceFromActivityToCurrentTimeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Opens Category Arithmetic. Add, Subtract, Divide, Multiply and Convert To Integer
			// all belong to it, and all are added in this method.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Arithmetic",
				DisplayName = "Add",
				Description = "Adds values of selected attributes and stores the result in a new attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorAddCaseAtributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorAddCaseAtributes ),
				EditorType = typeof( Case.AddCaseAttributes.AddCaseAttributesEditor),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its engine type lives in Engine.Enrichment. Divide, Multiply and Convert To Integer
			// come from Engine.Enrichment.Operators.Case.Math instead.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Arithmetic",
				DisplayName = "Subtract",
				Description = "Subtracts values of selected attributes and stores the result in a new attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorSubtractCaseAtributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorSubtractCaseAtributes ),
				EditorType = typeof( Case.SubtractCaseAttributes.SubtractCaseAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The only date-arithmetic entry among the case operators. The number of days and the
			// time attribute are chosen through its DatePlusDays editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Add Days to a Date",
				Description = "Creates a new timestamp by adding a selected number of days to a selected time attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDatePlusDays",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDatePlusDays ),
				EditorType = typeof( Case.DatePlusDays.DatePlusDaysEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Category Text appears here with Text End, and again in the clean-up method for Trim,
			// Replace, Limit Text Length, Upper Case and Add Time.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Text Start",
				Description = "Selects a given number of characters from the beginning of a text attribute value.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorTextLeft",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorTextLeft ),
				EditorType = typeof( Case.TextLeft.TextLeftEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Mirror of Text Start; the two differ only in engine type, editor and text.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Text End",
				Description = "Selects a given number of characters from the end of a text attribute value.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorTextRight",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorTextRight ),
				EditorType = typeof( Case.TextRight.TextRightEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// UsageFrequencyPercent is 0.98. Its engine type comes from Operators.Lookup, not from
			// Operators.Case.Lookup like Combine Boolean Attributes, and both paths are used as
			// written.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Grouping",
				DisplayName = "Categorize Attribute Values",
				Description = "Allows to create categories for a selected numerical attribute.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseRangeCategory",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Lookup.OperatorCaseRangeCategory ),
				EditorType = typeof( Case.CaseRangeCategory.CaseRangeCategoryEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 0.98,
			} );

			// From here to the end of this method, BlockType is listed first in each initialiser.
			// That changes only the order in which the properties are assigned.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Statistics",
				DisplayName = "Summarize Values",
				Description = "Summarizes values of a selected event attribute in a case.",
				OperatorName = "OperatorSumEventsAtribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorSumEventsAtribute ),
				EditorType = typeof( Case.SumEventsAttribute.SumEventsAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );


			// Engine type from Operators.Case.Math, like Multiply, Convert To Integer, Summarize
			// Values, Case Cost and Set Group Value.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Arithmetic",
				DisplayName = "Divide",
				Description = "Divides values of selected attributes and stores the result in a new attribute.",
				OperatorName = "OperatorDivideAtributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorDivideAtributes ),
				EditorType = typeof( Case.DivideAttributes.DivideAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Third of the four arithmetic operations. It has a dedicated editor in
			// Case.MultiplyCaseAttributes, the same arrangement as Add and Subtract.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Arithmetic",
				DisplayName = "Multiply",
				Description = "Multiplies values of selected attributes and stores the result in a new attribute.",
				OperatorName = "OperatorMultiplyCaseAtributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorMultiplyCaseAtributes ),
				EditorType = typeof( Case.MultiplyCaseAttributes.MultiplyCaseAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Statistics entry that counts distinct values. It has its own editor in
			// Case.CountUniqueAttributeValues.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Statistics",
				DisplayName = "Count Values",
				Description = "Counts the number of distinct values of a selected attribute in a case.",
				OperatorName = "OperatorCountUniqueAttributeValues",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorCountUniqueAttributeValues ),
				EditorType = typeof( Case.CountUniqueAttributeValues.CountUniqueAttributeValuesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// One of eight Grouping entries, all added in this method: Case Completed, Variant
			// Classification, Group Attribute Values, Representative Case Attribute, Combine
			// Boolean Attributes, Categorize Attribute Values, this one and Count Boolean
			// Attributes with Value.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Grouping",
				DisplayName = "Concatenate Attributes",
				Description = "Concatenates values of selected attributes.",
				OperatorName = "OperatorConcatenateAttributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConcatenateAttributes ),
				EditorType = typeof( Case.ConcatenateAttributes.ConcatenateAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// OperatorName has no Operator prefix because it matches the engine type name, and the
			// next entry follows the same pattern. Their editors sit in the sibling namespaces
			// Case.MatchActivity.Values and Case.MatchActivity.Counts.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Comparison",
				DisplayName = "Compare Event Attributes for two Activities",
				Description = "Creates an attribute which indicates whether two selected activities have the same values of two selected event attributes (considers all values for multiple activity executions).",
				OperatorName = "MatchActivityValues",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Lookup.MatchActivityValues ),
				EditorType = typeof( Case.MatchActivity.Values.MatchActivityValuesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Shares the engine namespace Operators.Case.Lookup with the previous entry. It
			// compares execution counts rather than attribute values.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Comparison",
				DisplayName = "Compare Activity Counts",
				Description = "Creates an attribute which indicates whether the number of executions of two selected activities in a case is the same.",
				OperatorName = "MatchActivityCounts",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Lookup.MatchActivityCounts ),
				EditorType = typeof( Case.MatchActivity.Counts.MatchActivityCountsEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last Grouping entry. It reads a set of Boolean attributes and has a dedicated editor
			// in Case.BooleanCount.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Grouping",
				DisplayName = "Count Boolean Attributes with Value",
				Description = "In a group of selected Boolean attributes counts the number of attributes with a given value.",
				OperatorName = "OperatorBooleanCount",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorBooleanCount ),
				EditorType = typeof( Case.BooleanCount.BooleanCountEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );


			// Last Arithmetic entry, with its engine type from Operators.Case.Math. Its dedicated
			// editor sits in Case.ConvertToInteger.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Arithmetic",
				DisplayName = "Convert To Integer",
				Description = "Convert a double or single to a 32 bit integer.",
				OperatorName = "OperatorConvertToInteger",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorConvertToInteger ),
				EditorType = typeof( Case.ConvertToInteger.ConvertToIntegerEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last case entry, and the only one in this method with Category Attribute. That
			// category is used mostly by clean-up and activity entries.
			data.Add( new ValdetorViewMapper()
			{
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				Category = "Attribute",
				DisplayName = "Copy Attribute",
				Description = "Copy Attribute to a new attribute.",
				OperatorName = "OperatorCopyAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorCopyAttribute ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
		}

		/// <summary>
		/// Adds the conformance level operators for the block view
		/// </summary>
		/// <param name="data">List of mappers for the conformance enrichment editors</param>
		private void AddConformanceOperators( List<ValdetorViewMapper> data )
		{
			// First of eight conformance entries. All of them except BPMN Conformance have a
			// dedicated editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Allowed Case Start Activities",
				Description = "Defines a conformance issue if a case does not start with one of the selected activities.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceShouldStartWith",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceShouldStartWith ),
				EditorType = typeof( Case.ConformanceStartWith.ConformanceShouldStartWithEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Counterpart of the start-activities check, looking at the end of the case. Its
			// editor lives in Case.ConformanceEndWith.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Allowed Case End Activities",
				Description = "Defines a conformance issue if a case does not end with one of the selected activities.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceShouldEndWith",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceShouldEndWith ),
				EditorType = typeof( Case.ConformanceEndWith.ConformanceShouldEndWithEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Checks that a selected activity is present. The next entry checks the opposite case,
			// and each has its own editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Mandatory Activity",
				Description = "Defines a conformance issue if a selected activity is not performed in a case.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceShouldExist",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceShouldExist ),
				EditorType = typeof( Case.ConformanceShouldExist.ConformanceShouldExistEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The only conformance entry that sets UsageFrequencyPercent; its value is 0.96.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Undesired Activity",
				Description = "Defines a conformance issue if a selected activity is performed in a case.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceShouldNotExist",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceShouldNotExist ),
				EditorType = typeof( Case.ConformanceShouldNotExist.ConformanceShouldNotExistEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 0.96,
			} );

			// Flags repetition of a selected activity. Its editor lives in
			// Case.ConformanceRepeats.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Repeated Activity",
				Description = "Defines a conformance issue if a selected activity is repeated in a case.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceDontAllowRepeats",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceDontAllowRepeats ),
				EditorType = typeof( Case.ConformanceRepeats.ConformanceDontAllowRepeatsEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Takes two selected activities and checks their order. Its editor lives in
			// Case.ConformanceActivityOrder.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Wrong Activity Order",
				Description = "Defines a conformance issue if two selected activities are performed in a wrong order.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceActivityOrder",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceActivityOrder ),
				EditorType = typeof( Case.ConformanceActivityOrder.ConformanceActivityOrderEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its editor lives under Conformance.ConformanceIssue, while the other dedicated
			// conformance editors sit under Case namespaces.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Conformance Issue",
				Description = "Allows to define a conformance issue using filters (e.g., one can define a conformance issue if time between activities exceeds a threshold).",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorConformanceIssue",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorConformanceIssue ),
				EditorType = typeof( Conformance.ConformanceIssue.ConformanceIssueEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last conformance entry and the only one in this method that uses the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "BPMN Conformance",
				Description = "Validates process conformance against a BPMN model using token replay on a Petri Net.",
				BlockType = EBlockType.EnrichmentConformanceBlockType,
				OperatorName = "OperatorBpmnConformance",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorBpmnConformance ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
		}

		/// <summary>
		/// Adds the Conformance Performance operators for the block view
		/// </summary>
		/// <param name="data">List of mappers for the case level enrichment editors</param>
		private void AddConPerfromanceOperators( List<ValdetorViewMapper> data )
		{
			// The only entry in this method with a dedicated editor, found in the Performance
			// namespace. The other two use the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Categorize Duration for Selected Cases",
				Description = "Creates duration categories for a selected duration attribute and selected cases (e.g., for specific Vendors or Customers).",
				BlockType = EBlockType.EnrichmentPerformanceBlockType,
				OperatorName = "OperatorPerformanceFilterCategory",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Performance.OperatorPerformanceFilterCategory ),
				EditorType = typeof( Performance.PerformanceFilterCategory.PerformanceFilterCategoryEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Engine type from Operators.Performance, like the other two entries in this method.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Categorize Duration for Activity",
				Description = "Creates duration categories for a selected activity",
				BlockType = EBlockType.EnrichmentPerformanceBlockType,
				OperatorName = "OperatorPerformanceActivityCategory",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Performance.OperatorPerformanceActivityCategory ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last performance entry. Like the previous one, it is configured through the generic
			// editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Case Duration Category for Activity",
				Description = "Creates case duration categories for a selected activity by summing the duration of all activities in a case.",
				BlockType = EBlockType.EnrichmentPerformanceBlockType,
				OperatorName = "OperatorPerformanceActivityAsCaseCategory",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Performance.OperatorPerformanceActivityAsCaseCategory ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

		}

		/// <summary>
		/// Adds the clean up operators for the block view
		/// </summary>
		/// <param name="data">List of mappers for the clean up enrichment editors</param>
		private void AddCleanUpOperators( List<ValdetorViewMapper> data )
		{
			// First of fifteen consecutive EnrichmentCleanUpBlockType entries. This one is
			// configured through the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Trim Text",
				Description = "Removes all leading and trailing white spaces.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "TrimStringAttributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.TrimStringAttributes ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Engine type from Operators.CleanUp, the same namespace as Fill Blanks in Event
			// Attribute in the activity method.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Convert to Case Attributes",
				Description = "Converts to case attributes all event attributes whose values don't change in cases.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorConvertPossibleEventColumnsToCaseColumns",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.CleanUp.OperatorConvertPossibleEventColumnsToCaseColumns  ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Time entry whose editor lives under CleanUp.DateTime.FreezeLogTime.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Freeze Time",
				Description = "Sets current dataset time to a selected date.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "FreezeLogTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.FreezeLogTime ),
				EditorType = typeof( CleanUp.DateTime.FreezeLogTime.FreezeLogTimeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Uses the generic editor. The description limits it to logs whose activities have
			// both a start and an end time.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Sort the log on start time",
				Description = "Sort the log on start time instead of end time. Only used when activities have a start and end time",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorSortOnActivityStartTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorSortOnActivityStartTime ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Attribute entry with a dedicated editor under CleanUp.Attribute.HideAttribute.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Hide Attribute",
				Description = "Hides a selected attribute from the user.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "HideAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.HideAttribute ),
				EditorType = typeof( CleanUp.Attribute.HideAttribute.HideAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Acts on all blank attributes rather than on a selected one, and uses the generic
			// editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Hide Blank Attributes",
				Description = "Hides all attributes that do not have any values.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorHideAttributesIfAllRowsAreNull",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorHideAttributesIfAllRowsAreNull ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its block type is clean-up, but its editor comes from the
			// Case.AnonymizeAllAttributes namespace. Editor namespaces and block types do not have
			// to match.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Anonymize",
				Description = "Anonymizes selected text attributes.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorAnonymizeAllAttributes",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorAnonymizeAllAttributes ),
				EditorType = typeof( Case.AnonymizeAllAttributes.AnonymizeAllAttributesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Category is Attribute, while the editor lives under CleanUp.Text.Rename. Category
			// and editor namespace are set independently.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Change Attribute Name",
				Description = "Changes the name of a selected attribute.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorRenameAtribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorRenameAtribute ),
				EditorType = typeof( CleanUp.Text.Rename.RenameAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Text entry with an editor under CleanUp.Text.Replace.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Replace Text",
				Description = "Replaces specified text in a selected text attribute.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "ReplaceAttributeText",
				OperatorType = typeof( valdetor.Engine.Enrichment.ReplaceAttributeText ),
				EditorType = typeof( CleanUp.Text.Replace.ReplaceAttributeTextEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Time entry with an editor under CleanUp.ShiftActivityTime.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Shift Activity Time",
				Description = "Shifts the time of a selected activity by a selected time period.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorShiftActivityTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorShiftActivityTime ),
				EditorType = typeof( CleanUp.ShiftActivityTime.ShiftActivityTimeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its editor lives under CleanUp.Text.AttributeSetDisplayName. It sits next to Change
			// Attribute Name, which changes the attribute name itself.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Change Attribute Display Name",
				Description = "Changes the display name of a selected attribute.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorAttributeSetDiplayName",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorAttributeSetDiplayName ),
				EditorType = typeof( CleanUp.Text.AttributeSetDisplayName.AttributeSetDisplayNameEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Category is Text, while the editor sits under CleanUp.Attribute.LimitString.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Limit Text Length",
				Description = "Truncates values of a selected text attribute to a specified maximum number of characters.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "LimitStringLength",
				OperatorType = typeof( valdetor.Engine.Enrichment.LimitStringLength ),
				EditorType = typeof( CleanUp.Attribute.LimitString.LimitStringLengthEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Text entry with an editor under CleanUp.Text.UpperCase.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Upper Case",
				Description = "Converts all values of a selected text attribute to upper case.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "UpperCaseAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.UpperCaseAttribute ),
				EditorType = typeof( CleanUp.Text.UpperCase.UpperCaseAttributeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
			// Its editor is written with its fully qualified name, which names the same type that
			// CleanUp.Text.AddTime.AddTimeEditor would name inside this namespace.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Text",
				DisplayName = "Add Time to attribues",
				Description = "Add specified seconds, minutes, hours, days, week, months or years to all or selected attributes",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorAddTime",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorAddTime ),
				EditorType = typeof( valdetor.DatasetOperatorViews.CleanUp.Text.AddTime.AddTimeEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last of the consecutive clean-up entries. Its engine type comes from
			// Engine.Enrichment.TimeZone, and it uses the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Correct Time Zone",
				Description = "Adjust the log data to the company selected timezone",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorCorrectTimeZone",
				OperatorType = typeof( valdetor.Engine.Enrichment.TimeZone.OperatorCorrectTimeZone ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The first entry in this method with EBlockType.EnrichmentAttributesBlockType. From here to Set Group Value,
			// only Filter Process Log uses CleanUp.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Comparison",
				DisplayName = "2 Way Match",
				Description = "2 way match between two activity values",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "Operator2WayMatch",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operator2WayMatch ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Attributes-block entry in the clean-up method. Its engine type comes from
			// Operators.Case.Attribute, and it uses the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Convert Currency To Base",
				Description = "Convert Currency attribute to a base currency",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorConvertCurrencyToBaseAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Attribute.OperatorConvertCurrencyToBaseAttribute ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Engine type from Engine.DatasetOperators.Attribute, like Compare Case Attributes,
			// but configured through the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Comparison",
				DisplayName = "Compare Multiple Case Attributes",
				Description = "Compare Multiple Case Attributes and create a new boolean attribute",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorCaseCompareMultipleAttributes",
				OperatorType = typeof( valdetor.Engine.DatasetOperators.Attribute.OperatorCaseCompareMultipleAttributes ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// One of the three Hidden entries, and the only one in the clean-up method. It still
			// carries full types like any visible entry.
			data.Add( new ValdetorViewMapper()
			{
				Hidden = true,
				Category = "Comparison",
				DisplayName = "Event Order Algorithm",
				Description = "Change the Event Order Algorithm",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorEventOrderAlgorithm",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorEventOrderAlgorithm ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// The only EnrichmentCleanUpBlockType entry in this tail of the method. Its editor
			// comes from Case.FilterLog.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Filter Process Log",
				Description = "Uses a list of filters to removed unwanted data from the process log",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorFilterLog",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Filter.OperatorFilterLog ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Case.FilterLog.FilterLogEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last entry of the method. Its dedicated editor lives in Case.Attribute, the same
			// namespace as the Format String editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Set Group Value",
				Description = "Create a case attribute and set the value of each case based on a aggregate value of a group of values",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorSetGroupValue",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Math.OperatorSetGroupValue ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Case.Attribute.OperatorSetGroupValueEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
		}

		/// <summary>
		/// Adds the Event block view operators
		/// </summary>
		/// <param name="data">List of mappers for the Event  enrichment editors</param>
		private void AddEventOperators( List<ValdetorViewMapper> data )
		{
			// OperatorName has no Operator prefix because it matches the engine type
			// EventTimeDifference. Its editor sits under EventAttribute.DateTime.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Duration Between Two Event Attributes",
				Description = "Calculates duration between two selected event time attributes.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "EventTimeDifference",
				OperatorType = typeof( valdetor.Engine.Enrichment.EventTimeDifference ),
				EditorType = typeof( valdetor.DatasetOperatorViews.EventAttribute.DateTime.EventTimeDifference.EventTimeDifferenceEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Second and last event entry. Its editor lives under EventAttribute.ExpectedOrder.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Time",
				DisplayName = "Expected Order",
				Description = "Sets the expected order of activities. It is used to order activities which were executed on the same day and the time of execution is unknown.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDefineExpectedOrder",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorDefineExpectedOrder ),
				EditorType = typeof( valdetor.DatasetOperatorViews.EventAttribute.ExpectedOrder.OperatorDefineExpectedOrderEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
		}

		/// <summary>
		/// Adds the Activity block view operators
		/// </summary>
		/// <param name="data">List of mappers for the Activity  enrichment editors</param>
		private void AddActivityOperators( List<ValdetorViewMapper> data )
		{
			// First EnrichmentActivitiesBlockType entry in Data. Its editor lives under
			// Activity.Update.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Create Update Activity",
				Description = "Creates an Update Activity if the value of a selected attribute changes in a case.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityUpdate",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityUpdate),
				EditorType = typeof( Activity.Update.ActivityUpdateEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Hidden is set after ViewType here, while the other two Hidden entries set it first;
			// in each case the property ends as true.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Remove Activity",
				Description = "Removes all events with a given activity name.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityRemove",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityRemove ),
				EditorType = typeof( Activity.Remove.ActivityRemoveEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				Hidden = true,
			} );

			// Activities-block entry with the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Remove Duplicate Events",
				Description = "Removes an event if a duplicate event exists in a case.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityRemoveMatching",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityRemoveMatching ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Has a dedicated editor under Activity.StutterRemove. Per its description it both
			// removes repeats and writes a count attribute.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Remove Repeated Activities",
				Description = "Removes repeated activities in a case and creates an attribute (Activity Count) which specifies the number of activity executions.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityStutterRemoval",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityStutterRemoval ),
				EditorType = typeof( Activity.StutterRemove.ActivityStutterRemovalEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Category Attribute combined with the Activities block, using the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Activity Copy Latest EventValue",
				Description = "",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityCopyLatestEventValue",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityCopyLatestEventValue ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Shares the Activity.Remove editor namespace with the hidden Remove Activity entry
			// but uses a different editor type, RemoveActivitiesEditor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Remove Activities",
				Description = "Remove one or more activities from the log",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorRemoveActivities",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorRemoveActivities ),
				EditorType = typeof( Activity.Remove.RemoveActivitiesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),

			} );

			// First of three entries that set BlockViewAccess to Public. The others are the next
			// two entries, and every remaining entry leaves it unset.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Duplicate Cases in Log",
				Description = "Copy the cases multiple times and create new case ID's to test log size",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorDuplicateCases",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Misc.OperatorDuplicateCases ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				BlockViewAccess = valdetor.BlockViews.EBlockViewAccess.Public
			} );

			// The only Public entry that uses EnrichmentActivitiesBlockType. The other two Public
			// entries use EnrichmentAttributesBlockType.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Add Activity For Missed Case Deadline",
				Description = "If a case deadline was missed like payment Due date an activity will be added",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorAddActivityForMissedCaseDeadline",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorAddActivityForMissedCaseDeadline ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				BlockViewAccess = valdetor.BlockViews.EBlockViewAccess.Public
			} );

			// Last Public entry. Its engine type comes from Operators.Apps, and its dedicated
			// editor from Case.DuplicateInvoices.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Find Duplicate Invoices",
				Description = "Calculate attributes for Duplicate Invoices",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorFindDuplicateInvoices",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Apps.OperatorFindDuplicateInvoices ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Case.DuplicateInvoices.DuplicateInvoicesEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				BlockViewAccess = valdetor.BlockViews.EBlockViewAccess.Public
			} );

			// One of two clean-up entries added in this method; Set Process Metadata is the other.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Fill Blanks in Event Attribute",
				Description = "Fill Blanks with values from previous values in Event Attribute. This should be used for event attributes like SalesOrder status. Each activity might not have the current status so this enrichment will set the values correctly.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorFillBlanksActivityAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.CleanUp.OperatorFillBlanksActivityAttribute ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Activities-block entry configured through the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = null,
				DisplayName = "Activity Order Classification",
				Description = "This will create several new attributes and determined if any events have uncertain ordering.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorActivityOrderClassification",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorActivityOrderClassification ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its editor comes from Case.Attribute, shared with Set Group Value.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Format String",
				Description = "Create a new text attribute which is formatted from several other attributes.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorFormatString",
				OperatorType = typeof( valdetor.Engine.Enrichment.OperatorFormatString ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Case.Attribute.OperatorFormatStringEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Has 0.95, the lowest of the six UsageFrequencyPercent values. Its engine and editor
			// types both sit in Python namespaces.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Python",
				Description = "Make changes to the dataset using Python code.",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorPython",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Python.OperatorPython ),
				EditorType = typeof( valdetor.DatasetOperatorViews.Python.OperatorPythonEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
				UsageFrequencyPercent = 0.95,
			} );

			// First of two entries whose editors come from the AI namespace; LLM Classification is
			// the second.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "AI Case Prediction",
				Description = "Train and predict using AI models",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorAICasePrediction",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.AI.OperatorAICasePrediction ),
				EditorType = typeof( AI.AICasePredictionEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// OperatorName has no Operator prefix because it copies the engine type name
			// EnrichmentLLMPredictor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "LLM Classification",
				Description = "Classify cases using LLM without training - just define categories and the LLM will classify each case",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "EnrichmentLLMPredictor",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.AI.EnrichmentLLMPredictor ),
				EditorType = typeof( AI.LLMPredictorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Engine type from Operators.Case.Lookup, configured through the generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Time To Previous Case In the Group",
				Description = "Select an attribute to group by and then calculate the time to the previous group. Example: when was the previous patient visit",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "EnrichmentTimeToPreviousCaseInGroup",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Case.Lookup.EnrichmentTimeToPreviousCaseInGroup ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Second clean-up entry in this method, with its engine type from Operators.Misc.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Set Process Metadata",
				Description = "Sets metadata fields on the process log including process name, description, notes, and AI/LLM instructions.",
				BlockType = EBlockType.EnrichmentCleanUpBlockType,
				OperatorName = "OperatorSetProcessMetadata",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Misc.OperatorSetProcessMetadata ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Its block type is EnrichmentAttributesBlockType although it adds an activity,
			// because block type is set per entry.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Add Activity From Case Attribute",
				Description = "Use to turn for example Check-In Time into an activity so it can be seen in process map",
				BlockType = EBlockType.EnrichmentAttributesBlockType,
				OperatorName = "OperatorAddActivityFromCaseAttribute",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Activity.OperatorAddActivityFromCaseAttribute ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Activity Information and Edge Information both use EBlockType.EnrichmentActivitiesBlockType. Only
			// Activity Information has a dedicated editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Activity Information",
				Description = "Sets display names, colors, descriptions, conformance issues, costs, and times for activities.",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorSetActivityInformation",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Activity.OperatorSetActivityInformation ),
				EditorType = typeof( Activity.ActivityInformation.ActivityInformationEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );

			// Last entry in Data. Its engine type comes from Operators.Edge, and it uses the
			// generic editor.
			data.Add( new ValdetorViewMapper()
			{
				Category = "Attribute",
				DisplayName = "Edge Information",
				Description = "Sets colors, descriptions, and conformance settings for edges (transitions between activities).",
				BlockType = EBlockType.EnrichmentActivitiesBlockType,
				OperatorName = "OperatorSetEdgeInformation",
				OperatorType = typeof( valdetor.Engine.Enrichment.Operators.Edge.OperatorSetEdgeInformation ),
				EditorType = typeof( Generic.GenericEnrichmentOperatorEditor ),
				ViewType = typeof( Generic.GenericEnrichmentOperatorDisplay ),
			} );
		}
	}
}
