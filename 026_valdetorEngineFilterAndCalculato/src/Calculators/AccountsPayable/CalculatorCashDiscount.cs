using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.SuperLogging;

// ReSharper disable All

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	/// <summary>
	/// Calculates, over paid invoices, how many carried a cash discount, how many were paid after
	/// the discount date, the savings lost, and the lost discount per vendor.
	/// </summary>
	public class CalculatorCashDiscount : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		private readonly System.DateTime _minDate = new System.DateTime(1900, 1, 1);

		/// <summary>
		/// Initialization method of the calculator. Resolves the standard attribute and activity names
		/// when the caseview belongs to the accounts payable process.
		/// </summary>
		/// <param name="caseView"></param>
		private void Initialize(SuperCaseView caseView)
		{
			// Attribute and activity names are set only for the AccountsPayable process; for any
			// other process they stay null and the ThrowIfNull checks in IsCaseViewValid throw
			// instead of returning an error result.
			if (caseView.Log.ProcessName == "AccountsPayable")
			{
				_payInvoiceActivityName = AccountsPayableStandardActivities.PayInvoice.Name;
				_invoicePaidDate = AccountsPayableStandardAttributes.InvoicePaidDate.Name;
                _vendor = AccountsPayableStandardAttributes.Vendor.Name;
				_discountDate = AccountsPayableStandardAttributes.DiscountDate.Name;
				_cashDiscountAmount = AccountsPayableStandardAttributes.CashDiscountAmount.Name;
			}
		}

		private string _payInvoiceActivityName;

		private string _discountDate;

		private string _cashDiscountAmount;
		private string _invoicePaidDate;

		private string _vendor;

		/// <summary>
		/// Test if all the parameter required by the calculator are present in the caseview and can
		/// be used to generated the calculation.
		/// </summary>
		/// <param name="caseView">CaseView to be analyzed.</param>
		/// <returns>Result object containing the result. False if fails and a description of the failure.</returns>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			Initialize(caseView);
			var result = new CalculatorResult(true);

			if (caseView == null)
			{
				return result.AddErrorMessage("caseView is null");
			}

			if (caseView.CaseTable.Log == null)
			{
				return result.AddErrorMessage("Log is null");
			}

			// check if _discountDate is null
			System.ArgumentNullException.ThrowIfNull(_discountDate, nameof(_discountDate));
			result.CheckForCaseColumn(caseView.CaseTable.Log, _discountDate);

			// check if _cashDiscountAmount is null
			System.ArgumentNullException.ThrowIfNull(_cashDiscountAmount, nameof(_cashDiscountAmount));
			result.CheckForCaseColumn(caseView.CaseTable.Log, _cashDiscountAmount);

			// check if _vendor is null
			System.ArgumentNullException.ThrowIfNull(_vendor, nameof(_vendor));
			result.CheckForCaseColumn(caseView.CaseTable.Log, _vendor);

			// check if _payInvoiceActivityName is null
			System.ArgumentNullException.ThrowIfNull(_payInvoiceActivityName, nameof(_payInvoiceActivityName));
			result.CheckForActivity(caseView, _payInvoiceActivityName);

			return result;
		}

		/// <summary>
		/// Return the English description of the calculator.
		/// </summary>
		/// <param name="caseView">The Caseview to apply the calculator too.</param>
		/// <returns></returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// Add a row to the dataTable using name and value.
		/// </summary>
		/// <param name="table">DataTable to update</param>
		/// <param name="name">Name of the parameter to add to the table</param>
		/// <param name="dynValue">The value of the parameter to add to the table.</param>
		private static void AddRow(DataTable table, string name, dynamic dynValue)
		{
			// Assumes the table's first column is the name and the second the value.
			DataRow row = table.NewRow();
			row[0] = name;
			row[1] = dynValue;
			table.Rows.Add(row);
		}

		/// <summary>
		/// Event that is send at the conclusion of a computation.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Calculate method of the calculator. Calculates the out puts of the Cash Discount calculator.
		/// </summary>
		/// <param name="caseView">CaseView from which to calculate the values.</param>
		public CalculatorOutputBase Calculate(SuperCaseView caseView)
		{
			Initialize(caseView);
			var process = caseView.CaseTable.Log;

			// Value is typed object because it holds both integer counts and the float savings
			// total.
			var dtSummary = new DataTable();
			dtSummary.Columns.Add("Name", typeof(string));
			dtSummary.Columns.Add("Value", typeof(object));

			// Deferred query, so it is re-evaluated by each Count and by every query built on it.
			// Rows whose paid date is not a DateTime are excluded along with empty ones.
			var invoices = caseView.Rows
				.Select(c => new { c, invoicePaidDate = c.GetValue(_invoicePaidDate) as System.DateTime? })
				.Where(a => a.invoicePaidDate != null)
				.Select(a => a.c);

			AddRow(dtSummary, "Total Number of Invoices Paid", invoices.Count());
			// Only a positive discount amount with a discount date counts; the amount is compared
			// dynamically, so it must be a type that compares with an int.
			var cashDiscountInvoices = invoices
				.Select(c => new { c, cashDiscountAmount = c.GetValue(_cashDiscountAmount) })
				.Select(a => new { a, discountDate = a.c.GetValue(_discountDate) })
				.Where(a => (a.a.cashDiscountAmount != null) && (a.a.cashDiscountAmount > 0) &&
							(a.discountDate != null)).Select(a => a.a.c);
			AddRow(dtSummary, "Invoices with potential cash/early pay discounts", cashDiscountInvoices.Count());

			// Paying on the discount date itself is not a miss; only a paid date strictly later
			// counts. Amounts not held as float drop out here.
			var missedDiscountInvoices = cashDiscountInvoices.Select(c => new { c, discountDate = c.GetValue(_discountDate) })
				.Select(a => new { a, invoicePaidDate = a.c.GetValue(_invoicePaidDate) })
				.Select(a => new { a, cashDiscountAmount = a.a.c.GetValue(_cashDiscountAmount) as float? })
				.Where(a => a.cashDiscountAmount != null && a.a.invoicePaidDate > a.a.a.discountDate).Select(a => a.a.a.c);

			// Summed as float, so for example 12.5 and 7.25 give 19.75 in the Value column.
			var missedDiscountPotentialSavings = missedDiscountInvoices
				.Select(c => new { c, cashDiscountAmount = c.GetValue(_cashDiscountAmount) as float? })
				.Where(a => a.cashDiscountAmount != null)
				.Sum(a => a.cashDiscountAmount.Value);
			AddRow(dtSummary, "Invoices where discount was missed", missedDiscountInvoices.Count());
			AddRow(dtSummary, "Savings lost due to missed discounts", missedDiscountPotentialSavings);

			// One row per vendor with a missed discount; the count is missed invoices, not all
			// discounted ones.
			var dtVendor = new DataTable();
			dtVendor.Columns.Add("Vendor", typeof(string));
			dtVendor.Columns.Add("Total Potential Discount Value", typeof(double));
			dtVendor.Columns.Add("Invoices with potential discounts", typeof(int));
			// Invoices without a vendor are grouped together and shown under an empty name.
			// Vendors are ordered so the largest lost discount comes first.
			var invoiceFromVendor = from m in missedDiscountInvoices
									let vendor = m.GetValue(_vendor) as string
									group m by vendor into grp
									select new
									{
										Vendor = grp.Key ?? "",
										Sum = grp.Sum(p => (double)p.GetValue(_cashDiscountAmount)),
										Count = grp.Count()
									}
										into summarizedGrp
									orderby summarizedGrp.Sum descending
									select summarizedGrp;
			foreach (var result in invoiceFromVendor)
			{
				var row = dtVendor.NewRow();
				row[0] = result.Vendor;
				row[1] = result.Sum;
				row[2] = result.Count;
				dtVendor.Rows.Add(row);
			}

			var output = new CalculatorOutputBase
			{
				OperatorName = "CalculatorCashDiscount",
				Tables = new[] { dtSummary, dtVendor },
				RemovedCaseView = new SuperCaseView(process.CaseTable, caseView.Rows.Except(cashDiscountInvoices))
			};

			// A failing progress handler is logged and swallowed so the computed output is still
			// returned.
			try
			{
				ProgressEvent?.Invoke(100);
			}
            catch (System.Exception error)
			{
				Log.Error(error, error.Message ?? "");
			}
			return output;
		}

		/// <summary>
		/// Save the setting of the filter to a string so that it can be persisted to the 
		/// database and reloaded at a later time.
		/// </summary>
		/// <returns>Settings encoded as a string.</returns>
		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Load the settings of this calculator from a previously saved string.
		/// </summary>
		/// <param name="text">The encoded setting string.</param>
		public void LoadSettingsFromText(string text)
		{
		}
	}
}
