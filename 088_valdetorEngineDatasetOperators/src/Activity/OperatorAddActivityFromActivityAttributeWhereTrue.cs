using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Activity
{
    /// <summary>
    /// <p>
    /// This operator provides you the ability to fill in gaps in the activity chain.
    /// Like additional support activities or additional manual validation activities.
    /// The new event will be created when a case has a event with a specific name,
    /// and an attribute column with a true value.
    /// </p>
    /// <p>
    /// It will find the first time when the event was recorded, or optionally the last time.  It will clone
    /// all the attributes, creating a exact copy of the event.  It will then change the name in the new
    /// event.
    /// </p>
    /// <p>
    /// In other words, you could tell it to find the first time someone clicked the priority class order override value in the process.  (Category Attribute = "PriorityClassOverrideValue")  This value is recorded on the event "Clicked Save", the order overridden is recorded in the order entry event.  In your process you don't have a record of the priority class override event.  To find the difference between overridden and not overridden events, you simply need to find an event which records the override event.  When you run this operator it will scan all the cases where the attribute column "PriorityClassOverrideValue" is true, and if it finds a event with the name "Clicked Save", it will make a copy of that event, and change the name to be the new activity name.  You could then use this data to analyze the activity duration of the override events, you could perform a process flow analysis where you could quickly find a high number of users overriding the priority class, etc.
    /// </p>
    /// <p>
    /// This operator has been developed in the C# language, and uses the Newtonsoft JSON Library.  For more information,
    /// please visit the valdetor API documention and samples page.
    /// </p>
    /// </summary>
    public class OperatorAddActivityFromActivityAttributeWhereTrue : IEnrichmentOperator
    {
        /// <summary>
        /// The name of the attribute column you are searching the activity attribute table with, this attribute
        /// is expected to be a boolean type of column.
        /// </summary>
        public String AttributeColumnName { get; set; }

		/// <summary>
		/// Picks which matching event is cloned when a case holds it more than once; defaults to
		/// the last one by time.
		/// </summary>
		public FirstOrLastEnum AttributeActivityFirstOrLast { get; set; } = FirstOrLastEnum.Last;

        /// <summary>
        /// Name of the activity in the activity table that you are looking into to find the times when the true/false
        /// property for the activity was found.
        /// </summary>
        public String AttributeActivityName { get; set; }

        /// <summary>
        /// The new event name that the activity being searched will have applied in the new Event Log being produced by the operator.
        /// This means that if the AttributeActivityName was the string "Clicked Save", and the AttributeColumnName was the
        /// column "OrderOverridden" and NewActivityName was called "OrderOverriden" and the column was true, the new
        /// activity in the new log would be a event called "OrderOverridden" with the same timestamp as the original event
        /// "Clicked Save", and the case id of the original event "Clicked Save".
        /// </summary>
        public String NewActivityName { get; set; }

        /// <summary>
        /// The valdetor Studio display name of the new activity being created.
        /// This is the display name used when a dashboard or other visualization lookup the column name.
        /// The system may have multiple event names with a different name, but always map to a standard activity
        /// with a certain display name.  This happens when a log may record the same event multiple times.
        /// For example in a loan approval process, may have the event Request Application and the event
        /// Request Loan mapped to the same standard activity display name of Application Requested.  This means that
        /// anything looking at the activity display name column will look at the results for both Request Application
        /// and Request Loan the same, whereas when you look at the activity name column you will have two different
        /// results.  This is to give you the ability to either perceive the system as having a single activity or multiple
        /// activities.  The activity display name is for single activity approach.
        /// </summary>
        public String NewActivityDisplayName { get; set; }

        /// <summary>
        /// Optional property for when the new event being created should have a expected order assigned to it.  The expected
        /// order to is used in valdetor studio to sort multiple events with the same timestamp, as well as to help the system
        /// understand and find missing activities in your process.
        /// </summary>
        public int? NewExpectedOrder { get; set; }

        /// <summary>
        /// Property to identify the operator by Name.
        /// </summary>
        public string OperatorName => GetType().Name;

		/// <summary>
		/// Execute the add activity from activity attribute where true operator.
		/// </summary>
		/// <param name="log">The event Log to execute the operator on.</param>
		/// <param name="enrichmentBlockId">The enrichment block being executed, used for super logging.</param>
		/// <param name="executionSettings">The execution settings that you can used to control how the operator runs.</param>
		/// <returns>Returns the event Log with the expanded activity table.</returns>
		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			// A missing column name is a configuration error and throws, while a log that simply
			// lacks the column is passed back unchanged.
			ArgumentNullException.ThrowIfNull(AttributeColumnName, nameof (AttributeColumnName));
			if (!log.HasColumn(AttributeColumnName))
				return log;
			var attributeColumn = log.GetColumn(AttributeColumnName);
			ArgumentNullException.ThrowIfNull(attributeColumn, nameof (attributeColumn));
			// The truth test below casts the value to bool, so any other column type is refused
			// here rather than failing inside the loop.
			if (attributeColumn.DataType != TypeEnum.Boolean)
				throw new ArgumentException("OperatorAddActivityFromLastActivityAttributeWhereTrue - The column name " + AttributeColumnName + " must be boolean");
			// Counts every case holding the activity, whether or not the attribute is true, so the
			// reserved room can exceed the rows actually written.
			var list = log.CaseView.Rows
				.Where(c => c.Events
					.Any(p => p.Activity == AttributeActivityName));
			// The query is deferred; Count runs it once here and the foreach runs it again, so the
			// log must not change in between.
			var count = list.Count();
			if (count == 0)
				return log;

			// Reserves one extra event row per candidate case before any row is taken, so
			// GetNextAvailableRow has room for each clone.
			log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + count);

			foreach (var caseRow in list)
			{
				// The true value is read from each event; events where it is false or null are
				// skipped.
				var attributeEvent = (AttributeActivityFirstOrLast == FirstOrLastEnum.First ? caseRow.Events
						.Select(e => new
						{
							e,
							trueValue = ((SuperRow)e).GetValue(AttributeColumnName)
						}).Where(c => c.e.Activity == AttributeActivityName && c.trueValue != null && (bool)c.trueValue)
						.OrderBy(c => c.e.Time)
						.Select(c => c.e).FirstOrDefault() : caseRow.Events
						.Select(e => new
						{
							e,
							trueValue = ((SuperRow)e).GetValue(AttributeColumnName)
						}).Where(c => c.e.Activity == AttributeActivityName && c.trueValue != null && (bool)c.trueValue)
						.OrderBy(c => c.e.Time).Select(c => c.e).LastOrDefault());
				// Null when no matching event has a true attribute, and then no row is added.
				if (attributeEvent != null)
				{
					// The row is taken only once a source event is found, so unused reserved rows
					// are left for the shrink below.
					var newRow = log.EventTable.GetNextAvailableRow(caseRow);
					foreach (var column in log.EventTable.ColumnList)
					{
						// Calculated columns are skipped because they are derived after the case
						// view is rebuilt; every stored value, time included, is copied from the
						// source event.
						if (!column.IsCalculated)
							newRow.SetValue(column.ColumnName, ((SuperRow)attributeEvent).GetValue(column.ColumnName));
					}
					// The activity name is overwritten after the copy, otherwise the clone would
					// carry the source event's name.
					ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);
					newRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);
					// Without a value here the clone keeps the expected order copied from the
					// source event.
					if (NewExpectedOrder.HasValue)
					{
						ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName);
						newRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewExpectedOrder.Value);
					}
				}
			}
			// Gives back the reserved rows that were not used, for example 10 reserved and 7
			// filled leaves 3 to release.
			log.EventTable.ShrinkRowCapacity();
			// Cases are rebuilt so the new events show up in CaseView, which IsAlreadyCalculated
			// and later operators read.
			log.GenerateCaseView(false);
			return log;
		}

        /// <summary>
        /// This method will return true if the event log already contain the activity that is being created by the operator.  This is useful
        /// to prevent causing problems when calculating the event log multiple times.  It also is used for some diagnostic to help customers
        /// understand the operation of the event log.
        /// </summary>
        /// <param name="log">The event log that is being inspected to see if the operator has already created the new activity</param>
        /// <returns>True if the operator does not need to execute, false if it should execute.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // True as soon as any case holds an event with the new name, even one that was in the
            // log before this operator ran.
            return log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == NewActivityName)).Any();
        }

        /// <summary>
        /// Copies each setting field by field so the instance that is already registered keeps its
        /// identity; a null result leaves every setting as it was.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorAddActivityFromActivityAttributeWhereTrue>(text);
            if (settings != null)
            {
                AttributeActivityFirstOrLast = settings.AttributeActivityFirstOrLast;
                AttributeActivityName = settings.AttributeActivityName;
                AttributeColumnName = settings.AttributeColumnName;
                NewActivityDisplayName = settings.NewActivityDisplayName;
                NewActivityName = settings.NewActivityName;
                NewExpectedOrder = settings.NewExpectedOrder;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
