/*
 * Adds a calculated string column that sorts each case's payment into a paid or unpaid category.
 * Execute declares the new column with the due date, paid date and timeliness columns as its
 * sources, then fills it for each case through CalculatePaymentCategory. The four column names
 * come from the settings properties, which LoadSettingsFromText copies from a JSON form of this
 * operator and SaveSettingsToString writes back out.
 */
using Newtonsoft.Json;
using System;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorPaymentCategoryAttribute : valdetor.Engine.EnrichmentAPI.IEnrichmentOperator
    {
        public string DueDateAttributeName { get; set; }

        public string PaidDateAttributeName { get; set; }

        public string PaymentTimelinessAttributeName { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                new[] { this.DueDateAttributeName, PaidDateAttributeName, this.PaymentTimelinessAttributeName }, null, NewAttributeName, DisplayFormatEnum.Unknown);
            // Every row in CaseView gets a value; a row whose paid date and due date are both null
            // ends up as Unpaid - no due date.
            foreach (var caseRow in log.CaseView.Rows)
            {
                var category = CalculatePaymentCategory(caseRow);
                caseRow.SetValue(NewAttributeName, category);
            }
            return log;
        }

        public string CalculatePaymentCategory(SuperCaseRow caseRow)
        {
            var dueDate = caseRow.GetValue(DueDateAttributeName);
            // Only whether a paid date exists matters; its value is never read, and the early,
            // on-time or late split comes from the timeliness column instead.
            var paidDateAvailable = caseRow.GetValue(PaidDateAttributeName) != null;
            var timeliness = caseRow.GetValue(PaymentTimelinessAttributeName);
            if (paidDateAvailable)
            {
                if (dueDate != null)
                {
                    // The sign of timeliness decides the category: -2 gives Paid early, 0 gives
                    // Paid on time and 3 gives Paid late.
                    if (timeliness < 0)
                        return "Paid early";
                    if (timeliness == 0)
                        return "Paid on time";
                    return "Paid late";
                }
                return "Paid - no due date";
            }
            else
            {
                if (dueDate != null)
                {
                    // Unpaid cases are compared against the log's company current date, not the
                    // machine clock; a current date after the due date means overdue, and an equal
                    // one means due today.
                    var currentDate = caseRow.GetLog().GetCompanyCurrentDate();
                    if (currentDate > dueDate)
                        return "Unpaid - overdue";
                    if (currentDate == dueDate)
                        return "Unpaid - due today";
                    return "Unpaid - not due";
                }
            }
            return "Unpaid - no due date";
        }

        /// <summary>
        /// True once the target column exists in the case table.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var attribute = JsonConvert.DeserializeObject<OperatorPaymentCategoryAttribute>(text);

            this.DueDateAttributeName = attribute.DueDateAttributeName;
            this.NewAttributeName = attribute.NewAttributeName;
            PaidDateAttributeName = attribute.PaidDateAttributeName;
            PaymentTimelinessAttributeName = attribute.PaymentTimelinessAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
