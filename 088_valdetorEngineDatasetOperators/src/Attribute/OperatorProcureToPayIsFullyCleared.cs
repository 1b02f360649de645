/*
 * Marks each case with a Yes/No flag telling whether every invoice posted or cleared in it has
 * both a post event and a clear event. Execute leaves the log alone when the fully-posted column
 * is absent. Otherwise it declares the boolean column and walks each case's events, grouping post
 * and clear events by invoice id. Its settings are five names copied from a JSON form of this
 * operator.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorProcureToPayIsFullyCleared : valdetor.Engine.EnrichmentAPI.IEnrichmentOperator
    {
        public string IsFullyPostedColumnName { get; set; }

        public string InvoiceIdColumnName { get; set; }

        public string PostInvoiceActivityName { get; set; }

        public string ClearInvoiceActivityName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Without the fully-posted column, the log is returned untouched and no new column is
            // added.
            if (!log.CaseTable.HasColumn(IsFullyPostedColumnName))
                return log;

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Calculated, new[] { IsFullyPostedColumnName }, null, NewAttributeName, DisplayFormatEnum.YesNo);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var isFullyPosted = caseRow.GetValue(IsFullyPostedColumnName);
                // Cases whose fully-posted value is null get no value at all; only the presence of
                // a value is tested, not whether it is true.
                if (isFullyPosted != null)
                {
                    var hasClearEvent = caseRow.Events.Any(p => p.Activity == ClearInvoiceActivityName);
                    // A case with no clear event at all is set to false without any grouping.
                    if (hasClearEvent)
                    {
                        var result = true;
                        // Events other than post and clear are filtered out before grouping, and
                        // events with a null invoice id form one group of their own.
                        var x =
                            from e in caseRow.Events
                            let invoiceId = e.GetValue(InvoiceIdColumnName)
                            let activityName = e.Activity
                            where activityName == PostInvoiceActivityName ||
                                  activityName == ClearInvoiceActivityName
                            group e by invoiceId into grp
                            select grp;
                        if (x != null)
                        {
                            foreach (var group in x.ToList())
                            {
                                var hasPostIvoice = group.Where(p => p.Activity == PostInvoiceActivityName).Any();
                                var hasClearInvoice = group.Where(p => p.Activity == ClearInvoiceActivityName).Any();
                                // One invoice that lacks either event makes the whole case false.
                                // If invoice A is posted and cleared but invoice B is only posted,
                                // B's group has no clear event, so the result is false.
                                if (!hasPostIvoice || !hasClearInvoice)
                                    result = false;
                            }
                        }

                        caseRow.SetValue(NewAttributeName, result);
                    }
                    else
                        caseRow.SetValue(NewAttributeName, false);
                }
            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var attribute = JsonConvert.DeserializeObject<OperatorProcureToPayIsFullyCleared>(text);

            ClearInvoiceActivityName = attribute.ClearInvoiceActivityName;
            IsFullyPostedColumnName = attribute.IsFullyPostedColumnName;
            InvoiceIdColumnName = attribute.InvoiceIdColumnName;
            PostInvoiceActivityName = attribute.PostInvoiceActivityName;
            NewAttributeName = attribute.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
