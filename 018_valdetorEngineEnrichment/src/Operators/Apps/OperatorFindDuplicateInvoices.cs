/*
 * Flags potentially duplicate invoices in a log's case table by writing group and match-type
 * values into derived columns. Execute checks that the four required columns exist and registers
 * the output columns. It optionally narrows the cases through FilterList, then builds an
 * InvoiceInfo for each case whose vendor, amount, number and date are all non-null. A first pass
 * groups by vendor plus invoice number and labels each group of two or more. An optional second
 * pass groups the cases whose InvDup_GroupValue reads null by vendor plus rounded amount, and
 * links invoice numbers within edit distance two. Settings round-trip through JSON, with the
 * filter list carried as its own string.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Filter;
using Newtonsoft.Json;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;
using valdetor.Engine.Standards;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.Types;

namespace valdetor.Engine.Enrichment.Operators.Apps
{
    /// <summary>
    /// Enrichment operator configured by column names, an optional filter list and a flag for the
    /// similar-number pass.
    /// </summary>
    public class OperatorFindDuplicateInvoices : IEnrichmentOperator
    {
        public string InvoiceNumberColumnName { get; set; }

        public string VendorColumnName { get; set; }

        public string InvoiceAmountColumnName { get; set; }

        public string InvoiceDateColumnName { get; set; }

        public string DueDateColumnName { get; set; } // Useful for matching invoices that have the same amount, date, vendor but different due dates

        /// <summary>
        /// When true, Execute runs the second vendor-plus-amount pass with edit-distance matching
        /// on invoice numbers.
        /// </summary>
        public bool UseSimilarInvoiceNumbers { get; set; }

        /// <summary>
        /// Use this property when we load this operator from a text file
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// The list of filters is not serialized in the normal way; its settings are stored in FilterListSettings instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// Uses the runtime type name, so a derived class reports its own name.
        /// </summary>
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Finds groups of potentially duplicate invoices and marks them in the case table
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Each check throws if the name is null or the case table lacks the column;
            // DueDateColumnName is not checked here, and HasSameAttributes treats a null due-date
            // column as matching.
            MakeSureColumnIsCaseColumn(log, InvoiceNumberColumnName);
            MakeSureColumnIsCaseColumn(log, VendorColumnName);
            MakeSureColumnIsCaseColumn(log, InvoiceAmountColumnName);
            MakeSureColumnIsCaseColumn(log, InvoiceDateColumnName);

            // The match and group columns are filled by this operator. The columns marked
            // hidden are review fields that are left empty here for agents
            // to fill in.
            log.CaseTable.AddColumnLater("InvDup_MatchType", TypeEnum.String,false, SuperColumnType.Derived, null,null, "InvDup_MatchType", DisplayFormatEnum.Text);
            log.CaseTable.AddColumnLater("InvDup_GroupName", TypeEnum.String, false, SuperColumnType.Derived, null, null, "InvDup_GroupName", DisplayFormatEnum.Text);
            log.CaseTable.AddColumnLater("InvDup_GroupCount", TypeEnum.Double, false, SuperColumnType.Derived, null, null, "InvDup_GroupCount", DisplayFormatEnum.Number);
            log.CaseTable.AddColumnLater("InvDup_GroupValue", TypeEnum.Double, false, SuperColumnType.Derived, null, null, "InvDup_GroupValue", DisplayFormatEnum.Number);
            log.CaseTable.AddColumnLater("InvDup_NotADuplicate", TypeEnum.Boolean, true, SuperColumnType.System, null, null, "InvDup_NotADuplicate", DisplayFormatEnum.TrueFalse);
            log.CaseTable.AddColumnLater("InvDup_IsResolved", TypeEnum.Boolean, true, SuperColumnType.System, null, null, "InvDup_IsResolved", DisplayFormatEnum.TrueFalse);
            log.CaseTable.AddColumnLater("InvDup_ResolvedBy", TypeEnum.String, true, SuperColumnType.System, null, null, "InvDup_ResolvedBy", DisplayFormatEnum.Text);
            log.CaseTable.AddColumnLater("InvDup_ResolvedTime", TypeEnum.DateTime, true, SuperColumnType.System, null, null, "InvDup_ResolvedTime", DisplayFormatEnum.DateAndTime);
            log.CaseTable.AddColumnLater("InvDup_Outcome", TypeEnum.String, true, SuperColumnType.System, null, null, "InvDup_Outcome", DisplayFormatEnum.Text);
            log.CaseTable.AddColumnLater("InvDup_Comments", TypeEnum.String, true, SuperColumnType.System, null, null, "InvDup_Comments", DisplayFormatEnum.Text);

            // The whole case view is used unless at least one filter is configured.
            SuperCaseView filterCaseView = log.CaseView;
            if (FilterList.List.Count > 0)
            {
                filterCaseView = FilterList.Execute(log.CaseView);
            }

            // Each Select wraps the previous anonymous object, so every extra ".c" steps one level
            // back toward the original row. Only the due date may be null, because the Where drops
            // rows missing any of the other four values.
            var potentialDuplicateInvoices = filterCaseView.Rows
                .Select(c => new { c, vendorName = c.GetValue(VendorColumnName) })
                .Select(c => new { c, invoiceAmount = c.c.GetValue(InvoiceAmountColumnName) })
                .Select(c => new { c, invoiceNumber = c.c.c.GetValue(InvoiceNumberColumnName) })
                .Select(c => new { c, invoiceDate = c.c.c.c.GetValue(InvoiceDateColumnName) })
                .Select(c => new { c, dueDate = c.c.c.c.c.GetValue(DueDateColumnName) })
                .Where(c => c.c.c.c.c.vendorName != null && c.c.c.c.invoiceAmount != null && c.c.c.invoiceNumber != null && c.c.invoiceDate != null)
                .Select(c => new InvoiceInfo()
                {
                    CaseId = c.c.c.c.c.c.CaseIdString,
                    InvoiceAmount = (float)c.c.c.c.invoiceAmount,
                    InvoiceNumber = string.Format("{0}", c.c.c.invoiceNumber),
                    VendorName = string.Format("{0}", c.c.c.c.c.vendorName),
                    InvoiceDate = c.c.invoiceDate,
                    DueDate = c.dueDate,
                    CaseRow = c.c.c.c.c.c
                }).ToArray();

            // Groups by GetGroupName, e.g. vendor "North" with number "1001" gives key
            // "North_1001". Only groups of two or more are kept, and ToArray materialises them
            // before any cell is written.
            foreach (var grp in potentialDuplicateInvoices.Select(invoiceInfo => new { invoiceInfo, groupName = GetGroupName(invoiceInfo) })
                         .Where(c => c.groupName != null).Select(c => new { groupName = c.groupName, invoiceInfo = c.invoiceInfo }).GroupBy(c => c.groupName,c => c.invoiceInfo)
                         .Where(grp => grp.Count() > 1).ToArray())
            {
                InvoiceInfo[] grpArray = grp.ToArray();
                // Sorted by case start time before classification, while grpArray keeps the
                // grouping order for the writes below.
                InvoiceInfo[] orderedArray = grpArray.OrderBy(p => p.CaseRow.CalcCaseStartTime()).ToArray();

                // For example, two rows with equal amount and date but different due dates give
                // "Invoice Due Date Change".
                var type = GetMatchType(orderedArray);
                var sum = grp.Select(invoiceInfo => invoiceInfo.InvoiceAmount).Sum();

                foreach (var grpItem in grpArray)
                {
                    // Every member of a group receives the same count, key, match type and summed
                    // amount.
                    grpItem.CaseRow.SetValue("InvDup_GroupCount", grp.Count());
                    grpItem.CaseRow.SetValue("InvDup_GroupName", grp.Key);
                    grpItem.CaseRow.SetValue("InvDup_MatchType", type);
                    if (sum != null)
                        grpItem.CaseRow.SetValue("InvDup_GroupValue", (float)sum);
                }
            }

            // Invoice numbers that differ slightly would not share a key in the first pass, so
            // this pass regroups by vendor plus rounded amount and compares the numbers by edit
            // distance.
            if (UseSimilarInvoiceNumbers)
            {
                // Create another version of the list of items - query an array of the same list
                // This time we want to group by vendor + amount
                foreach (var grp in potentialDuplicateInvoices
                             .Where(p => p.CaseRow.GetValue("InvDup_GroupValue") == null)
                             .Select(c => new { c, groupName = GetVendorAmountGroupName(c) })
                         .Where(c => c.groupName != null).Select(c => new { groupName = c.groupName, invoiceInfo = c.c }).GroupBy(c => c.groupName, c => c.invoiceInfo)
                         .Where(grp => grp.Count() > 1).ToArray())
                {
                    InvoiceInfo[] grpArray = grp.ToArray();

                    // Each invoice is compared only with those after it. With [A, B, C] where A~B
                    // and B~C, index 0 writes A and B under A's name, then index 1 rewrites B and
                    // C under B's name, so the last matching target decides a row's group.
                    for (int index = 0; index < grpArray.Length - 1; index++)
                    {
                        InvoiceInfo targetInvoice = grpArray[index];
                        InvoiceInfo[] groupArray = grpArray.Skip(index + 1).ToArray();
                        var similarInvoices = FindSimilarInvoiceNumbers(targetInvoice, groupArray);
                        if (similarInvoices.Length > 0)
                        {
                            // Key is the vendor-amount key plus the target's number, e.g.
                            // "North_250_1001".
                            var groupName = GetVendorAmountGroupName(targetInvoice) + "_" + targetInvoice.InvoiceNumber;
                            var sum2 = similarInvoices.Select(invoiceInfo => invoiceInfo.InvoiceAmount).Sum();
                            foreach (var item in similarInvoices.ToArray())
                            {
                                item.CaseRow.SetValue("InvDup_GroupName", groupName);
                                item.CaseRow.SetValue("InvDup_GroupCount", similarInvoices.Length);
                                item.CaseRow.SetValue("InvDup_MatchType", "Similar Invoice Number");
                                if (sum2 != null)
                                    item.CaseRow.SetValue("InvDup_GroupValue", (float)sum2);
                            }
                        }
                    }
                }
            }



            return log;
        }

        /// <summary>
        /// Puts the target first, then adds each group member whose number is at most two edits
        /// away. For example, "1001" and "1010" differ by two substitutions and match. Returns an
        /// empty array when nothing besides the target matched.
        /// </summary>
        private InvoiceInfo[] FindSimilarInvoiceNumbers(InvoiceInfo target, InvoiceInfo[] groupArray)
        {
            List<InvoiceInfo> list = new List<InvoiceInfo>() { target };
            foreach (InvoiceInfo item in groupArray)
            {
                var similar = TextComparison.LevenshteinDistance(target.InvoiceNumber, item.InvoiceNumber);

                if (similar <= 2)
                {
                    list.Add(item);
                }
            }

            if (list.Count > 1)
                return list.ToArray();

            return [];
        }

        /// <summary>
        /// Checks run in priority order: an amount difference is reported before a date difference,
        /// and a date difference before a due-date difference. Every combination of the three flags
        /// yields one of the four labels.
        /// </summary>
        private string GetMatchType(InvoiceInfo[] invoiceInfos)
        {
            SuperCaseRow[] rows = invoiceInfos.Select(p => p.CaseRow).ToArray();

            var sameAmount = HasSameAttributes(rows, InvoiceAmountColumnName);
            var sameDate = HasSameAttributes(rows, InvoiceDateColumnName);
            var sameDueDate = HasSameAttributes(rows, DueDateColumnName);

            string? type = null;
            if (sameAmount &&  sameDate && sameDueDate)
            {
                type = "Exact";
            }
            else if (!sameAmount)
            {
                type = "Invoice Amount Change";
            }
            else if (!sameDate)
            {
                type = "Invoice Date Change";
            }
            else if (!sameDueDate)
            {
                type = "Invoice Due Date Change";
            }

            return type;
        }

        /// <summary>
        /// A null column name counts as all equal. Otherwise neighbouring rows are compared with
        /// object.Equals, so two nulls are equal, and values boxed as different types compare
        /// unequal. Equality across every neighbouring pair means all rows share the value.
        /// </summary>
        private bool HasSameAttributes(SuperCaseRow[] cases, string columnName)
        {
            if (columnName == null)
                return true;

            // Groups reaching here always have at least two members, since both passes keep only
            // groups of more than one.
            if (cases.Length < 2)
                throw new ValdetorEngineException("Can't compare attributes unless there are 2 or more cases");

            for (int index = 1; index < cases.Length; index++)
            {
                var prevCase = cases[index - 1];
                var currentCase = cases[index];
                if (!Equals(prevCase.GetValue(columnName), currentCase.GetValue(columnName)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Guards Execute against misconfiguration before any column is added.
        /// </summary>
        private void MakeSureColumnIsCaseColumn(SuperLog log, string columnName)
        {
            ArgumentNullException.ThrowIfNull(columnName);
            if (!log.CaseTable.HasColumn(columnName))
            {
                throw new ArgumentException("The column: " + columnName + " isn't a case column");
            }
        }

        /// <summary>
        /// The "0" format rounds the amount to a whole number, so 249.6 from vendor "North" gives
        /// "North_250", and amounts that round alike share a key.
        /// </summary>
        private string GetVendorAmountGroupName(InvoiceInfo invoiceInfo)
        {
            return $"{invoiceInfo.VendorName}_{invoiceInfo.InvoiceAmount:0}";
        }

        private string GetGroupName(InvoiceInfo invoiceInfo)
        {
            return invoiceInfo.VendorName + "_" + invoiceInfo.InvoiceNumber;
        }

        /// <summary>
        /// Builds vendor, date as yyyy-MM-dd and invoice number joined by underscores, read
        /// straight from the case row.
        /// </summary>
        private string GetGroupNameWithoutAmount(SuperCaseRow caseRow)
        {
            object invoiceNumber = caseRow.GetValue(InvoiceNumberColumnName);
            object vendorName = caseRow.GetValue(VendorColumnName);
            object invoiceDate = caseRow.GetValue(InvoiceDateColumnName);

            return string.Format("{0}_{1:yyyy-MM-dd}_{2}", vendorName, invoiceDate, invoiceNumber);
        }

        /// <summary>
        /// FilterList is marked JsonIgnore, so its settings are copied into FilterListSettings
        /// first, and they travel inside the serialized operator.
        /// </summary>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Copies each setting field from a temporary deserialized instance. Text that deserializes
        /// to null leaves this instance unchanged.
        /// </summary>
        public void LoadSettingsFromText(String text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorFindDuplicateInvoices>(text);
            if (settings != null)
            {
                this.InvoiceNumberColumnName = settings.InvoiceNumberColumnName;
                this.VendorColumnName = settings.VendorColumnName;
                this.InvoiceAmountColumnName = settings.InvoiceAmountColumnName;
                this.InvoiceDateColumnName = settings.InvoiceDateColumnName;
                this.DueDateColumnName = settings.DueDateColumnName;
                this.UseSimilarInvoiceNumbers = settings.UseSimilarInvoiceNumbers;

                // The existing FilterList is kept and loaded in place, and only when saved filter
                // settings are present.
                if (settings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
            }
        }

        /// <summary>
        /// Returning false means the operator never reports its results as already present.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Delegates the choice of selectable columns to CalculatorDuplicateInvoices.
        /// </summary>
        public static SuperColumn[] GetValidAttributes(SuperCaseView caseView, string nameOfProperty)
        {
            return CalculatorDuplicateInvoices.GetValidAttributes(caseView, nameOfProperty);
        }
    }
}
