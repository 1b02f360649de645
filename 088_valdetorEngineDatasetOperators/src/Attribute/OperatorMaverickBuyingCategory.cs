/*
 * Labels each case with a procure-to-pay maverick-buying category by checking whether goods were
 * received, or an invoice was logged, before the purchase order line was created or approved.
 * Execute registers a string case column and writes GetCategory's label for each row of the case
 * view. GetCategory scans the case's events in order and keeps two flags for whether a create or
 * approve event has already been passed. It compares dates against the first create and approve
 * times that the case row reports. The first violation found decides the label.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Standards;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorMaverickBuyingCategory : IEnrichmentOperator
    {
        public String NewAttributeName { get; set; }

        #region IEnrichmentOperator

        public String OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.CaseTable.AddColumnLater(NewAttributeName,
                                        TypeEnum.String,
                                        false,
                                        SuperColumnType.Data,
                                        new string[] { "ActivityTime" },
                                        null,
                                        NewAttributeName,
                                        DisplayFormatEnum.Unknown);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var category = GetCategory(caseRow);
                caseRow.SetValue(NewAttributeName, category);
            }
            return log;
        }

        /// <summary>
        /// Returns one of four violation labels or "No Maverick Buying". Whether a receive or an
        /// invoice is flagged first depends only on event order; within each event, the created
        /// check comes before the approved check.
        /// </summary>
        private static string GetCategory(SuperCaseRow caseRow)
        {
            // PO Created and Received before PA Approval
            var createPOTimeFound = false;
            var approvePOTimeFound = false;
            foreach (var event1 in caseRow.Events)
            {
                // A receive event can only be flagged against creation or approval while the
                // matching flag is still false, meaning that event has not yet appeared in the
                // scan.
                if (event1.Activity == ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name)
                {
                    if (!createPOTimeFound)
                    {
                        var createPOTime = caseRow.GetFirstActivityTime(
                            ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name);
                        if (createPOTime != null)
                        {
                            // The comparison uses calendar dates, so a receive later on the same
                            // day as creation is not flagged. For example, a receive on the 3rd
                            // with first creation on the 5th returns "Receive before PO Created".
                            if (createPOTime.Value.Date > event1.Time.Date)
                            {
                                return "Receive before PO Created";
                            }
                        }
                    }

                    if (!approvePOTimeFound)
                    {
                        // This time is looked up again for every receive or invoice event; nothing
                        // is cached between iterations.
                        var approvePOTime = caseRow.GetFirstActivityTime(
                            ProcureToPayStandardActivities.ApprovePurchaseOrderLine.Name);
                        if (approvePOTime != null)
                        {
                            if (approvePOTime.Value.Date > event1.Time.Date)
                            {
                                return "Receive before PO Approved";
                            }
                        }
                    }

                }
                else if (event1.Activity == ProcureToPayStandardActivities.VendorInvoiceLine.Name)
                {

                    if (!createPOTimeFound)
                    {
                        // Same test as for receives, but it yields the invoice labels.
                        var createPOTime = caseRow.GetFirstActivityTime(ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name);
                        if (createPOTime != null)
                        {

                            if (createPOTime.Value.Date > event1.Time.Date)
                            {
                                return "Invoice before PO Created";
                            }
                        }
                    }

                    if (!approvePOTimeFound)
                    {
                        var approvePOTime = caseRow.GetFirstActivityTime(
                            ProcureToPayStandardActivities.ApprovePurchaseOrderLine.Name);
                        if (approvePOTime != null)
                        {
                            if (approvePOTime.Value.Date > event1.Time.Date)
                            {
                                return "Invoice before PO Approved";
                            }
                        }
                    }

                }
                else if (event1.Activity == ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name)
                {
                    // Once this flag is set, later receive and invoice events skip the creation
                    // check.
                    createPOTimeFound = true;
                }
                else if (event1.Activity == ProcureToPayStandardActivities.ApprovePurchaseOrderLine.Name)
                {
                    approvePOTimeFound = true;
                }

                // Once both events have been seen, no remaining event can be flagged, so the scan
                // stops early. The non-short-circuit & gives the same result here because both
                // operands are plain bools.
                if (createPOTimeFound & approvePOTimeFound)
                {
                    break;
                }
            }
            return "No Maverick Buying";
        }

        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Only NewAttributeName is taken from the settings text.
            var operators = JsonConvert.DeserializeObject<OperatorDurationBetweenActivities>(text);
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
