/*
 * Builds the enrichment notebook for a manufacturing log. A null log gets an empty notebook.
 * Otherwise it first adds string trimming and time-zone correction without any check. Next,
 * PartName and OrderedQuantity are turned into case attributes taken from the first event, with
 * "Setup" events excluded. Every later operator goes through AddNewOperatorIfNotAlreadyThere
 * together with the log. Several of these operators read the same event attributes:
 * RejectedQuantity, CompleteTimestamp and OrderedQuantity.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment.TimeZone;

namespace valdetor.Engine.DatasetOperators.Standards
{
    public class DatasetOperatorNotebookGeneratorManufacturing : BaseDatasetOperatorNotebookGenerator
    {
        public override ValdetorEnrichmentNotebook GetNotebook(SuperLog log)
        {
            var retValue = new ValdetorEnrichmentNotebook(102);

            if (log == null)
            {
                return retValue;
            }
            // These two operators are added directly, unlike the later ones, so they are not
            // checked against the log.
            retValue.AddNewOperator(new OperatorTrimAllStringAttributes());
            retValue.AddNewOperator(new OperatorCorrectTimeZone());

            // Both rename calls share this one array, so "Setup" events are excluded for both new
            // case attributes.
            var excludedActivities = new string[] { "Setup" };
            retValue.RenameAndCreateCaseAttribute(log, "PartName", "PartName_Activity", excludedActivities, EventSelectionType.First, true);
            retValue.RenameAndCreateCaseAttribute(log, "OrderedQuantity", "OrderedQuantity_Activity", excludedActivities, EventSelectionType.First, true);

            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorContainActivityAttribute()
            {
                ActivityAttributeName = "HasRework",
                ActivityAttributeValue = "Y",
                NewAttributeName = "Rework",
                TrueValue = "Has Rework",
                FalseValue = "No Rework",
            });

            // RejectedQuantity feeds this Rejected flag and is also the first rejected input of
            // the Yield operator below.
            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorGreaterThanActivityAttribute()
            {
                ActivityAttributeName = "RejectedQuantity",
                AttributeCompareValue = 0,
                NewAttributeName = "Rejected",
                TrueValue = "Has Rejected",
                FalseValue = "No Rejected",
            });

            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorDurationCategoryAttribute()
            {
                NewAttributeName = "CaseDurationCategory",
            });

            // CompleteTimestamp is the end time here and also the end point of ActivityDuration
            // below.
            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorIdleTimeBetweenActivities()
            {
                ActivityAttributeEndTimeName = "CompleteTimestamp",
                NewAttributeName = "IdleTime",
            });

            // ForceTimeDifference is set to true. The duration is expressed in total minutes.
            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorTimeDifferenceActivity()
            {
                ActivityAttributeNameFirst = "StartTimestamp",
                ActivityAttributeNameLast = "CompleteTimestamp",
                DurationType = TimeSpanDurationTypeEnum.TotalMinutes,
                NewAttributeName = "ActivityDuration",
                ForceTimeDifference = true,
            });

            // Yield combines the ordered quantity with two separate rejected-quantity attributes,
            // RejectedQuantity and QuantityForMRB.
            retValue.AddNewOperatorIfNotAlreadyThere(log, new OperatorManufactoringYield()
            {
                OrderedAttributeName = "OrderedQuantity",
                RejectedAttribute1 = "RejectedQuantity",
                RejectedAttribute2 = "QuantityForMRB",
                NewAttributeName = "Yield",
            });
            return retValue;
        }
    }
}
