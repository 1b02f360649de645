using Newtonsoft.Json;
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System.Linq;
using valdetor.Engine.Standards;

namespace valdetor.Engine.DatasetOperators.Activity
{
	/// <summary>
	/// This operator will create a new activity for the case, based on the last activity of the case, and use the specified attribute timestamp
	/// for the new event.  This means that the new event would be before the last event, and can be used for example
	/// to create a access email activity when the activity happened in the past, and was only recently recorded in the
	/// use a single attribute for the timestamp of when the event happened.
	/// </summary>
	public class OperatorAddActivityCloneFromCaseAttribute : IEnrichmentOperator
	{
		/// <summary>
		/// The name of the attribute column you are searching the activity attribute table with, this attribute
		/// is expected to be a datetime value.  The event will be created at the select timestamp.
		/// </summary>
		public String AttributeColumnName { get; set; }

		/// <summary>
		/// The name of the last activity in the event log that we are recording as the last event recorded that caused
		/// the attribute to be recorded.  For example when the event "Request Loan Approval" causes the Attribute
		/// "Access Emailed" to be recorded this is the name of the event "Request Loan Approval", and the AttributeColumnName
		/// would be "AccessEmailed" with a value of datetime.  When the case has no such event, the last activity of the
		/// case is used instead.
		/// </summary>
		public String CloneLastActivityName { get; set; }

		/// <summary>
		/// The new event name that the activity being searched will have applied in the new Event Log being produced by the operator.
		/// This means that, as per the example in the attribute activity name that if the the NewActivityName is "Approver Was Emailed"
		/// the activity in the new log would be a event called "Approver Was Emailed" with the same timestamp as the value of the
		/// attribute "AccessEmailed", and would have the same case id as the event "Request Loan Approval".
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
		/// and Request Lone the same, whereas when you look at the activity name column you will have two different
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
		/// property to identify the operator by Name.
		/// </summary>
		public string OperatorName => GetType().Name;

        /// <summary>
        /// Execute the add activity clone from case attribute operator.
        /// </summary>
        /// <param name="log">The event Log to execute the operator on.</param>
        /// <param name="enrichmentBlockId">The enrichment block being executed, used for super logging.</param>
        /// <param name="executionSettings">The execution settings that you can used to control how the operator runs.</param>
        /// <returns>Returns the event Log with the expanded activity table.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A missing column name throws, but a log without that column, a non-date column or a
            // non-attribute column is returned unchanged with no error.
            ArgumentNullException.ThrowIfNull(AttributeColumnName, nameof (AttributeColumnName));
			if (!log.HasColumn(AttributeColumnName))
				return log;

			var attributeColumn = log.GetColumn(AttributeColumnName);

			ArgumentNullException.ThrowIfNull(attributeColumn, nameof (attributeColumn));

			if (attributeColumn.DataType != TypeEnum.DateTime)
				return log;
			if (attributeColumn.Source != SourceEnum.Case)
				return log;

			// Reserves one row for every case, because any case may hold a date; cases with no
			// date leave their rows for the shrink below.
			var count = log.CaseView.Rows.Count;
			if (count == 0)
				return log;

			log.EventTable.ExpandRowCapacity(log.EventTable.RowCapacity + count);
			foreach (var caseView in log.CaseView.Rows)
			{
				// The pattern match skips cases whose value is null or not a DateTime, so no row
				// is added for them.
				if (((SuperRow) caseView).GetValue(AttributeColumnName) is DateTime dateTime)
				{
					ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumn.ColumnName);
                    // Checked only inside the loop, so a null name throws only when at least one
                    // case holds a date.
                    ArgumentNullException.ThrowIfNull(CloneLastActivityName, nameof(CloneLastActivityName));
					// Prefers the last event with the named activity; when the case has none, it
					// falls back to the last event of the case that has an activity.
					var attributeEvent = caseView.GetFirstOrLastActivity(log.EventTable.ActivityColumn.ColumnName, CloneLastActivityName, EventSelectionType.Last);
                    if (attributeEvent == null)
                    {
                        attributeEvent = caseView.GetFirstOrLastActivityNotNull(log.EventTable.ActivityColumn.ColumnName, EventSelectionType.Last);
                    }

					if (attributeEvent != null)
					{
						// Unlike the true-value operator, only case id, activity, time and
						// expected order are set; the other event columns of the source are not
						// copied.
						SuperEventRow newRow = log.EventTable.GetNextAvailableRow(caseView);

                        ArgumentNullException.ThrowIfNull(log.EventTable.ActivityColumnName);
						ArgumentNullException.ThrowIfNull(log.EventTable.TimeColumnName);

						// The source event supplies only the case; the time comes from the
						// attribute, so the new event may sort before earlier events.
						newRow.SetInternalCaseId(attributeEvent.InternalCaseId);
						newRow.SetValue(log.EventTable.ActivityColumnName, NewActivityName);
						newRow.SetValue(log.EventTable.TimeColumnName, dateTime);
						if (NewExpectedOrder.HasValue)
						{
							ArgumentNullException.ThrowIfNull(log.EventTable.ExpectedOrderColumnName);
							newRow.SetValue(log.EventTable.ExpectedOrderColumnName, NewExpectedOrder.Value);
						}
					}
				}
			}
			// Gives back reserved rows that were not filled, for example 50 cases with 20 dates
			// leaves 30 rows to release.
			log.EventTable.ShrinkRowCapacity();
			// The new events become visible in CaseView only once the case view is rebuilt.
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
			return log.CaseView.Rows.Where(c => c.Events.Any(p => p.Activity == NewActivityName)).Any();
		}

		/// <summary>
		/// Fields are assigned one by one so this instance is updated in place; text that parses to
		/// null leaves the current settings untouched.
		/// </summary>
		public void LoadSettingsFromText(string text)
		{
			var settings = JsonConvert.DeserializeObject<OperatorAddActivityCloneFromCaseAttribute>(text);
			if (settings != null)
			{
				CloneLastActivityName = settings.CloneLastActivityName;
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
