/*
 * Classifies each case by whether the ActivityPO, ActivityReceive and ActivityInvoice activities
 * agree. It does this separately for price and for quantity, and writes a label and the spread of
 * the three values into new case attributes. Execute checks the configured names, declares four
 * calculated case columns, then walks every case row calling SetPriceValues before
 * SetQuantityValues. Both setters get one number per activity from SelectActivityValue: the PO
 * side takes its latest value, while receive and invoice values are summed. Prices are compared
 * with the AcceptablePriceDifference tolerance through AreEqual, quantities with exact equality.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.Model;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class Operator3WayMatchTypeAttributes : IEnrichmentOperator
    {
        public string ActivityPO { get; set; }
        /// <summary>
        /// Extra activity names whose events also count as ActivityPO, one array for the price
        /// attribute and one for quantity; null means only ActivityPO itself is matched.
        /// </summary>
        public string[] ActivityPO_Price_Optionals { get; set; }
        public string[] ActivityPO_Quantity_Optionals { get; set; }
        public int MyProperty { get; set; }
        public string ActivityReceive { get; set; }
        public string ActivityInvoice { get; set; }
        /// <summary>
        /// Event attribute names read for price (ValueAttributeName) and quantity
        /// (QuantityAttributeName); each matching non-null value is cast to double.
        /// </summary>
        public string ValueAttributeName { get; set; }
        public string QuantityAttributeName { get; set; }
        /// <summary>
        /// Names of the four case columns written per case: the two type columns hold one of the
        /// label constants below, the two difference columns hold the largest minus the smallest of
        /// the three values as a float.
        /// </summary>
        public string NewAttributeNamePriceType { get; set; }

        public string NewAttributeNamePriceDifference { get; set; }
        public string NewAttributeNameQuantityType { get; set; }

        public string NewAttributeNameQuantityDifference { get; set; }



        /// <summary>
        /// Tolerance used both for price equality in AreEqual (strictly less than) and for snapping
        /// small price spreads to zero; quantity comparison ignores it.
        /// </summary>
        public double AcceptablePriceDifference { get; set; } = 0.01;
        public string OperatorName
        {
            get
            {
                // Uses the runtime type name, so the operator identifies itself by class name
                // without a stored setting.
                return GetType().Name;
            }
        }


        /// <summary>
        /// Labels written to the type columns; the literal "Error" in the setters remains when none
        /// of their branches applies.
        /// </summary>
        public const string AllMatch = "All Activities Match";
        public const string AllMismatch = "No Activities Match";

        /// <summary>
        /// Each single-mismatch label names the one activity whose value disagrees while the other
        /// two agree.
        /// </summary>
        public const string POMismatch = "Create item Mismatch";
        public const string ReceiveMismatch = "Receive item Mismatch";
        public const string InvoiceMismatch = "Invoice item Mismatch";

        /// <summary>
        /// Written when any of the three activities yields no value for the case; the matching
        /// difference column is then left unset.
        /// </summary>
        public const string NotEnoughData = "Not all activities performed";
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Required names are checked before any case row is touched, so a missing setting
            // fails before any value is written.
            if (ActivityPO == null)
                throw new ArgumentNullException(nameof(ActivityPO));
            if (ActivityReceive == null)
                throw new ArgumentNullException(nameof(ActivityReceive));
            if (ActivityInvoice == null)
                throw new ArgumentNullException(nameof(ActivityInvoice));

            if (ValueAttributeName == null)
                throw new ArgumentNullException(nameof(ValueAttributeName));
            if (QuantityAttributeName == null)
                throw new ArgumentNullException(nameof(QuantityAttributeName));
            if (NewAttributeNamePriceType == null)
                throw new ArgumentNullException(nameof(NewAttributeNamePriceType));
            if (NewAttributeNamePriceDifference == null)
                throw new ArgumentNullException(nameof(NewAttributeNamePriceDifference));
            if (NewAttributeNameQuantityDifference == null)
                throw new ArgumentNullException(nameof(NewAttributeNameQuantityDifference));
            // The three activity names are passed with each declared column, next to that column's
            // single source attribute.
            string[] TargetColumes = new string[] {
                ActivityPO,
                ActivityReceive,
                ActivityInvoice
            };
            log.CaseTable.AddColumnLater(NewAttributeNamePriceType, TypeEnum.String, false, SuperColumnType.Calculated
                  , new string[] { ValueAttributeName }
                  , TargetColumes
                  , NewAttributeNamePriceType, DisplayFormatEnum.Unknown);

            log.CaseTable.AddColumnLater(NewAttributeNamePriceDifference, TypeEnum.Double, false, SuperColumnType.Calculated
                  , new string[] { ValueAttributeName }
                  , TargetColumes
                  , NewAttributeNamePriceDifference, DisplayFormatEnum.Unknown);

            if (NewAttributeNameQuantityType == null)
                throw new ArgumentNullException(nameof(NewAttributeNameQuantityType));
            log.CaseTable.AddColumnLater(NewAttributeNameQuantityType, TypeEnum.String, false, SuperColumnType.Calculated
                    , new string[] { QuantityAttributeName }
                    , TargetColumes
                    , NewAttributeNameQuantityType, DisplayFormatEnum.Unknown);
            log.CaseTable.AddColumnLater(NewAttributeNameQuantityDifference, TypeEnum.Double, false, SuperColumnType.Calculated
                 , new string[] { QuantityAttributeName }
                 , TargetColumes
                 , NewAttributeNameQuantityDifference, DisplayFormatEnum.Unknown);

            // Each row gets both price and quantity results; the setters take the class constants
            // as parameters of the same names, so the labels written are the constants above.
            foreach (var caseRow in log.CaseView.Rows)
            {
                SetPriceValues(AllMatch, AllMismatch, POMismatch, ReceiveMismatch, InvoiceMismatch, caseRow);
                SetQuantityValues(AllMatch, AllMismatch, POMismatch, ReceiveMismatch, InvoiceMismatch, caseRow);
            }
            return log;

        }

        private void SetQuantityValues(string AllMatch, string AllMismatch, string POMismatch, string ReceiveMismatch, string InvoiceMismatch, SuperCaseRow caseRow)
        {
            if (ActivityPO == null)
                throw new ArgumentNullException(nameof(ActivityPO));
            if (ActivityReceive == null)
                throw new ArgumentNullException(nameof(ActivityReceive));
            if (ActivityInvoice == null)
                throw new ArgumentNullException(nameof(ActivityInvoice));

            if (QuantityAttributeName == null)
                throw new ArgumentNullException(nameof(QuantityAttributeName));

            // The PO quantity is the latest matching value, while receive and invoice quantities
            // are summed, so receipts of 4 and 6 against a PO of 10 and an invoice of 10 give All
            // Activities Match.
            var po = SelectActivityValue(caseRow, ActivityPO, ActivityPO_Quantity_Optionals, CalculationMethod.Latest, QuantityAttributeName);
            var receive = SelectActivityValue(caseRow, ActivityReceive, null, CalculationMethod.Sum, QuantityAttributeName);
            var invoice = SelectActivityValue(caseRow, ActivityInvoice, null, CalculationMethod.Sum, QuantityAttributeName);
            // If any of the three is null (no matching event with a non-null attribute), the case
            // gets only NotEnoughData.
            if (po.HasValue && receive.HasValue && invoice.HasValue)
            {
                string value = "Error";
                // Exact comparison, under which these five branches cover every combination; po
                // 10, receive 10, invoice 12 fails the first four and yields InvoiceMismatch.
                if (po == receive && receive == invoice)
                {
                    value = AllMatch;
                }
                else if (po != receive && po != invoice && receive != invoice)
                    value = AllMismatch;
                else if (po != receive && receive == invoice)
                    value = POMismatch;
                else if (receive != po && po == invoice)
                    value = ReceiveMismatch;
                else if (invoice != po && po == receive)
                    value = InvoiceMismatch;

                if (NewAttributeNameQuantityType == null)
                    throw new ArgumentNullException(nameof(NewAttributeNameQuantityType));
                caseRow.SetValue(NewAttributeNameQuantityType, value);

                if (NewAttributeNameQuantityDifference == null)
                    throw new ArgumentNullException(nameof(NewAttributeNameQuantityDifference));
                // The spread is the largest minus the smallest of the three, so 10, 10 and 12 give
                // 2, stored as a float.
                var difference = Math.Max(Math.Max(po.Value, receive.Value), invoice.Value) - (Math.Min(Math.Min(po.Value, receive.Value), invoice.Value));
                caseRow.SetValue(NewAttributeNameQuantityDifference, (float)difference);
            }
            else
            {
                if (NewAttributeNameQuantityType == null)
                    throw new ArgumentNullException(nameof(NewAttributeNameQuantityType));
                caseRow.SetValue(NewAttributeNameQuantityType, NotEnoughData);
            }
        }

        private void SetPriceValues(string AllMatch, string AllMismatch, string POMismatch, string ReceiveMismatch, string InvoiceMismatch, SuperCaseRow caseRow)
        {
            if (ActivityPO == null)
                throw new ArgumentNullException(nameof(ActivityPO));
            if (ActivityReceive == null)
                throw new ArgumentNullException(nameof(ActivityReceive));
            if (ActivityInvoice == null)
                throw new ArgumentNullException(nameof(ActivityInvoice));
            if (ValueAttributeName == null)
                throw new ArgumentNullException(nameof(ValueAttributeName));

            // Same selection as for quantity, but with the price optional names and
            // ValueAttributeName.
            var po = SelectActivityValue(caseRow, ActivityPO, ActivityPO_Price_Optionals, CalculationMethod.Latest, ValueAttributeName);
            var receive = SelectActivityValue(caseRow, ActivityReceive, null, CalculationMethod.Sum, ValueAttributeName);
            var invoice = SelectActivityValue(caseRow, ActivityInvoice, null, CalculationMethod.Sum, ValueAttributeName);
            if (po.HasValue && receive.HasValue && invoice.HasValue)
            {
                string value = "Error";
                // AreEqual is not transitive, so some inputs match no branch and keep "Error".
                // With po 10.008, receive 10 and invoice 10.016 and the default 0.01, po is near
                // both others, but receive and invoice are 0.016 apart.
                if (AreEqual(po, receive) && AreEqual(receive, invoice))
                {
                    value = AllMatch;
                }
                else if (AreEqual(po, receive) == false && AreEqual(po, invoice) == false && AreEqual(receive, invoice) == false)
                    value = AllMismatch;
                else if (AreEqual(po, receive) == false && AreEqual(receive, invoice))
                    value = POMismatch;
                else if (AreEqual(receive, po) == false && AreEqual(po, invoice))
                    value = ReceiveMismatch;
                else if (AreEqual(invoice, po) == false && AreEqual(po, receive))
                    value = InvoiceMismatch;
                if (NewAttributeNamePriceType == null)
                    throw new ArgumentNullException(nameof(NewAttributeNamePriceType));

                caseRow.SetValue(NewAttributeNamePriceType, value);
                // A spread below the tolerance is written as 0, e.g. prices 10.000, 10.004 and
                // 10.006 give 0.006, stored as 0; a spread of 0.5 is kept.
                var difference = Math.Max(Math.Max(po.Value, receive.Value), invoice.Value) - (Math.Min(Math.Min(po.Value, receive.Value), invoice.Value));
                if (difference < AcceptablePriceDifference)
                    difference = 0;
                if (NewAttributeNamePriceDifference == null)
                    throw new ArgumentNullException(nameof(NewAttributeNamePriceDifference));
                caseRow.SetValue(NewAttributeNamePriceDifference, (float)difference);
            }
            else
            {
                if (NewAttributeNamePriceType == null)
                    throw new ArgumentNullException(nameof(NewAttributeNamePriceType));
                caseRow.SetValue(NewAttributeNamePriceType, NotEnoughData);
            }

        }

        /// <summary>
        /// Returns false when either side is missing; otherwise true only when the absolute gap is
        /// strictly below AcceptablePriceDifference.
        /// </summary>
        private bool AreEqual(double? value1, double? value2)
        {
            if (value1.HasValue == false)
                return false;
            if (value2.HasValue == false)
                return false;
            if (Math.Abs(value2.Value - value1.Value) < AcceptablePriceDifference)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps events whose Activity equals activityName or appears in optionalActivityNames and
        /// whose attribute value is non-null. It casts each value to double and reduces them in
        /// event order by calculationMethod, returning null when nothing matches or the method has
        /// no case.
        /// </summary>
        private static double? SelectActivityValue(SuperCaseRow caseRow, string activityName, string[] optionalActivityNames, CalculationMethod calculationMethod, string attributeName)
        {
            var valueSet = caseRow.Events.Select(e => new { e, value = e.GetValue(attributeName) }).Where(c => (
            c.e.Activity == activityName || (optionalActivityNames != null && optionalActivityNames.Contains(c.e.Activity)))
            && c.value != null).Select(c => (double)c.value);
            // Any() guards the reductions, so Average, Max and Min never see an empty sequence;
            // the deferred query is evaluated again by each reduction.
            if (valueSet.Any())
            {
                switch (calculationMethod)
                {
                    case CalculationMethod.First:
                        return valueSet.FirstOrDefault();
                    case CalculationMethod.Latest:
                        // Latest is the last matching event in caseRow.Events order.
                        return valueSet.LastOrDefault();
                    case CalculationMethod.Sum:
                        return valueSet.Sum();
                    case CalculationMethod.Average:
                        return valueSet.Average();
                    case CalculationMethod.Max:
                        return valueSet.Max();
                    case CalculationMethod.Min:
                        return valueSet.Min();
                    default:
                        return null;
                }
            }
            return null;
        }
        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a fresh instance and copies the settings across; a null result
            // leaves current settings untouched. AcceptablePriceDifference becomes 0.01 when the
            // text omits it, because the new instance starts with that initializer value.
            var attributes = JsonConvert.DeserializeObject<Operator3WayMatchTypeAttributes>(text);
            if (attributes != null)
            {
                this.ActivityPO = attributes.ActivityPO;
                this.ActivityPO_Price_Optionals = attributes.ActivityPO_Price_Optionals;
                this.ActivityPO_Quantity_Optionals = attributes.ActivityPO_Quantity_Optionals;
                this.ActivityReceive = attributes.ActivityReceive;
                this.ActivityInvoice = attributes.ActivityInvoice;
                this.ValueAttributeName = attributes.ValueAttributeName;
                this.QuantityAttributeName = attributes.QuantityAttributeName;
                this.NewAttributeNamePriceType = attributes.NewAttributeNamePriceType;
                this.NewAttributeNamePriceDifference = attributes.NewAttributeNamePriceDifference;
                this.NewAttributeNameQuantityType = attributes.NewAttributeNameQuantityType;
                this.NewAttributeNameQuantityDifference = attributes.NewAttributeNameQuantityDifference;
                this.AcceptablePriceDifference = attributes.AcceptablePriceDifference;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Searches the case table, where Execute adds these columns.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // True as soon as any one of the four output columns exists, even if the others are
            // absent.
            if (log.CaseTable.ColumnList.Where(p => p.ColumnName == NewAttributeNamePriceType
               || p.ColumnName == NewAttributeNameQuantityType
               || p.ColumnName == NewAttributeNamePriceDifference
               || p.ColumnName == NewAttributeNameQuantityDifference).Any())
            {
                return true;
            }
            return false;
        }
    }
}
