/*
 * Computes days sales outstanding: the total value of invoices flagged as outstanding, divided by
 * the average invoiced amount per day since the date filter's start date. The attribute names for
 * the outstanding flag and the invoice value are configured properties, which IsCaseViewValid
 * checks before Calculate computes anything. Calculate also requires a start date. Settings are
 * stored as a two-element JSON string array: the calculator's own serialized fields first, then
 * the date filter's settings.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Sales
{
    public class CalculatorOutstandingInvoices : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        private const string CalculatorName = "CalculatorOutstandingInvoices";

        public CalculatorOutstandingInvoices()
        {
            // The filter exists from construction and its property has no setter, so loading
            // settings updates it in place instead of replacing it.
            DateFilter = new FilterDate();
        }

        public FilterDate DateFilter { get; }

        public string IsInvoiceOutstandingAttribute { get; set; } = null!;

        public string ValueAttribute { get; set; } = null!;

        public event CalculateProgressChangedEventHandler ProgressEvent = null!;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null!;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var result = IsCaseViewValid(caseView);
            if (!result.IsOk)
            {
                return new CalculatorOutputBase
                {
                    OperatorName = CalculatorName,
                    Result = result
                };
            }

            // IsCaseViewValid checks the start date only when one is set, so a missing start date
            // is rejected here.
            if (DateFilter.UsedStartDate == null)
            {
                return new CalculatorOutputBase
                {
                    OperatorName = CalculatorName,
                    Result = result.AddErrorMessage("No start date has been selected")
                };
            }

            //total outstanding amount
            var totalOutstandingAmount = SuperStatistics.Sum(caseView.Rows
                .Select(c => new { c, isOutstanding = c.GetValue(IsInvoiceOutstandingAttribute) as bool? })
                .Select(a => new { a, value = a.c.GetValue(ValueAttribute) })
                .Where(a => a.a.isOutstanding.HasValue && a.a.isOutstanding.Value == true && a.value != null)
                .Select(a => (double)a.value)
                .ToArray());

            //avg. invoice amount/day
            var totalAmount = SuperStatistics.Sum(DateFilter.Filter(caseView).Rows
                .Select(c => new { c, value = c.GetValue(ValueAttribute) })
                .Where(a => { return (a.value != null); })
                .Select(a => (double)a.value)
                .ToArray());

            // Counts whole days from midnight of the start date to the current date; the cast
            // drops fractions, so less than a full day gives 0.
            var calcDays = (int)(caseView.Log.GetCompanyCurrentDate() - DateFilter.UsedStartDate.Value.Date).TotalDays;
            if (calcDays <= 0)
            {
                return new CalculatorOutputBase
                {
                    OperatorName = CalculatorName,
                    Result = result.AddErrorMessage("The selected date range from start date to current date is zero")
                };
            }

            // Example: 90,000 invoiced over 30 days gives 3,000 per day; with 30,000 outstanding,
            // the result below is 10 days.
            var avgInvoiceAmountPerDay = totalAmount / calcDays;
            // A zero or negative daily average cannot serve as a divisor, so it is reported as a
            // range without data.
            if (avgInvoiceAmountPerDay <= 0.0)
            {
                return new CalculatorOutputBase
                {
                    OperatorName = CalculatorName,
                    Result = result.AddErrorMessage("The selected date range doesn't have any data")
                };
            }

            var daysOutstanding = totalOutstandingAmount / avgInvoiceAmountPerDay;

            ProgressEvent?.Invoke(100);

            return new CalculatorOutputBase(CalculatorName, daysOutstanding);
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var returnResult = new CalculatorResult(BlockResultTypeEnum.Success);

            if (DateFilter == null)
            {
                return returnResult.AddErrorMessage("DateFilter is null");
            }

            //validate date filter
            if (DateFilter.UsedStartDate != null)
            {
                var currentDate = caseView.Log.GetCompanyCurrentDate();
                if (DateFilter.UsedStartDate.Value > currentDate)
                {
                    return returnResult.AddErrorMessage("Start date must be < current date");
                }
            }

            if (string.IsNullOrWhiteSpace(IsInvoiceOutstandingAttribute))
            {
                return returnResult.AddErrorMessage("IsInvoiceOutstandingAttribute is null");
            }

            if (string.IsNullOrWhiteSpace(ValueAttribute))
            {
                return returnResult.AddErrorMessage("ValueAttribute is null");
            }

            // A missing value column returns a warning result rather than an error.
            if (caseView.Log.HasColumn(ValueAttribute) == false)
            {
                return returnResult.AddWarningMessage($"Column: {ValueAttribute} doesn't exist");
            }

            var valueColumn = caseView.Log.GetColumn(ValueAttribute);
            if (valueColumn == null)
            {
                return returnResult.AddErrorMessage($"Column: {ValueAttribute} not found");
            }

            // Only Int32 and Double value columns are accepted; every other type is an error.
            switch (valueColumn.DataType)
            {
                case TypeEnum.Int32:
                case TypeEnum.Double:
                    break;

                default:
                    return returnResult.AddErrorMessage($"Column: {ValueAttribute} has the wrong type: {valueColumn.DataType}");
            }

            return new CalculatorResult(true);
        }

        public string SaveSettingsToString()
        {
            // Each part is serialized to a string first, and then the pair is serialized as a
            // string array, which LoadSettingsFromText unpacks by index.
            return ValdetorJson.SerializeObject(new string[]
            {
                ValdetorJson.SerializeObject(this),
                DateFilter.SaveSettingsToString()
            });
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<string[]>(text);
            // Input that deserializes to null or to fewer than two elements throws before any
            // property is changed.
            if (settings == null || settings.Length < 2)
            {
                throw new ArgumentException("Invalid settings format", nameof(text));
            }

            // Only the two attribute names are copied from the deserialized instance; the date
            // filter is restored from the second element through its own loader.
            var data = JsonConvert.DeserializeObject<CalculatorOutstandingInvoices>(settings[0]);
            if (data != null)
            {
                IsInvoiceOutstandingAttribute = data.IsInvoiceOutstandingAttribute;
                ValueAttribute = data.ValueAttribute;
            }

            DateFilter.LoadSettingsFromText(settings[1]);
        }
    }
}
