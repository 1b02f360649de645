/*
 * Extension methods that queue enrichment operators on a notebook to turn an event column into a
 * case attribute. The usual sequence is three steps. First, the existing column is renamed out of
 * the way. Next, a CaseRepresentativeAttribute operator reads the renamed event column and writes
 * a case attribute under the original name. Last, an operator hides the leftover event column. The
 * log is only queried for column existence here; nothing is changed directly, and operators are
 * appended in the order the calls are made.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    public static class DatasetOperatorNotebookExtensions
    {
        /// <summary>
        /// Acts only when the case name exists as an event column and the event name is still free,
        /// so a second call with the same names adds nothing.
        /// </summary>
        public static void RenameAndCreateCaseAttribute(this ValdetorEnrichmentNotebook notebook, SuperLog log, string caseColumnName, string eventColumnName, string[] caseRepresentativeActivityNames, EventSelectionType caseRepresentativeEventSelection, bool selectLatestEventIfSpecificsAreNull = false)
        {
            if (log.EventTable.HasColumn(caseColumnName) && !log.EventTable.HasColumn(eventColumnName))
            {
                // Moves the event data to eventColumnName so that the case attribute created next
                // can take over caseColumnName.
                RenameIfNeeded(notebook, log, caseColumnName, eventColumnName);

                // create the case attribute
                notebook.AddNewOperator(new CaseRepresentativeAttribute
                {
                    EventColumnName = eventColumnName,
                    NewAttributeName = caseColumnName,
                    CaseRepresentativeActivityNames = caseRepresentativeActivityNames,
                    CaseRepresentativeEventSelection = caseRepresentativeEventSelection,
                    SelectLatestEventIfSpecificsAreNull = selectLatestEventIfSpecificsAreNull,
                    DerivedAttribute = false
                });

                // hide the event attribute
                notebook.AddNewOperator(new OperatorHideEventAttributeIfBehavesLikeCaseAttribute
                {
                    EventAttributeName = eventColumnName,
                    CaseAttributeName = caseColumnName
                });
            }
        }

        /// <summary>
        /// Unlike the overload above, this runs without checking columns and always hides the
        /// renamed column with HideAttribute. DerivedAttribute is not set here.
        /// </summary>
        public static void ConvertToCaseAttribute(this ValdetorEnrichmentNotebook notebook, SuperLog log, string eventColumnName, string[] caseRepresentativeActivityNames, EventSelectionType caseRepresentativeEventSelection, bool selectLatestEventIfSpecificsAreNull)
        {
            // For "Amount" the event data moves to "Amount~TEMP" and the case attribute is named
            // "Amount".
            string tempColumnName = eventColumnName + "~TEMP";

            // If the log lacks eventColumnName, no rename is queued, but the two operators below
            // are still added and refer to the temporary name.
            RenameIfNeeded(notebook, log, eventColumnName, tempColumnName);

            // create the case attribute
            notebook.AddNewOperator(new CaseRepresentativeAttribute
            {
                EventColumnName = tempColumnName,
                NewAttributeName = eventColumnName,
                CaseRepresentativeActivityNames = caseRepresentativeActivityNames,
                CaseRepresentativeEventSelection = caseRepresentativeEventSelection,
                SelectLatestEventIfSpecificsAreNull = selectLatestEventIfSpecificsAreNull
            });

            // hide the old event attribute
            notebook.AddNewOperator(new HideAttribute
            {
                AttributeName = tempColumnName
            });
        }

        /// <summary>
        /// attribute.Name becomes the case column name and attribute.EventName the name the event
        /// column is renamed to.
        /// </summary>
        public static void RenameAndCreateCaseAttribute(this ValdetorEnrichmentNotebook notebook, SuperLog log, ValdetorAttribute attribute, string[] caseRepresentativeActivityNames, EventSelectionType caseRepresentativeEventSelection, bool selectLatestEventIfSpecificsAreNull = false)
        {
            RenameAndCreateCaseAttribute(notebook, log, attribute.Name, attribute.EventName, caseRepresentativeActivityNames, caseRepresentativeEventSelection, selectLatestEventIfSpecificsAreNull);
        }

        /// <summary>
        /// Queues the rename only when the log reports the current name; the new name is not
        /// checked for collisions.
        /// </summary>
        public static void RenameIfNeeded(this ValdetorEnrichmentNotebook notebook, SuperLog log, string currentAttributeName, string newAttributeName)
        {
            if (log.HasColumn(currentAttributeName))
                notebook.AddNewOperator(new OperatorRenameAtribute(currentAttributeName, newAttributeName));
        }

    }
}
