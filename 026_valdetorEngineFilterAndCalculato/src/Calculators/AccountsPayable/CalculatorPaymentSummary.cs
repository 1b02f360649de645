/*
 * Sorts the invoice cases of an AccountsPayable case view into payment buckets and reports each
 * bucket as a count and a share of all invoices. Calculate picks the attribute names from the
 * process name, splits rows into paid and unpaid by whether a paid date is set, then subdivides by
 * due date and payment timeliness. The counts go into four tables that share one Name, Value and
 * Percent layout, and each bucket is also returned as its own case view. IsCaseViewValid reads the
 * due date name that Calculate caches, so it works before or after a calculation.
 */
using System;
using System.Linq;
using valdetor.Engine.Standards.AccountsPayable;
using Data = System.Data;
using valdetor.Engine.Discovery;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using valdetor.SuperLogging;
using valdetor.Engine.FilterAndCalculator.Calculator;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	public class CalculatorPaymentSummary : CalculatorBase, ICalculator<CalculatorPaymentSummaryOutput>
	{
		/// <summary>
		/// Attribute names are set by Calculate only for the AccountsPayable process and stay null
		/// until then.
		/// </summary>
		private string _invoicePaidDate = null;
		private string _paymentTimeliness = null;
		private string _dueDate = null;
		/// <summary>
		/// Raised once with 100 when Calculate finishes, just before it returns a successful
		/// output.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;
	

		/// <summary>
		/// Checks that a log is present, that the log has a due date column and that the view
		/// contains the PayInvoice activity; checks stop at the first missing log or due date name.
		/// </summary>
		public CalculatorResult IsCaseViewValid( valdetor.Engine.Model.Super.SuperCaseView caseView )
		{
			CalculatorResult result = new CalculatorResult( true );

			if ( caseView == null )
			{
				return result.AddErrorMessage( "caseView is null" );
			}

			if ( caseView.CaseTable.Log == null )
				return result.AddErrorMessage( "Log is null" );

			// The due date name comes from the AccountsPayable process, whether or not Calculate
			// has run yet.
			string dueDate = _dueDate ?? ( caseView.Log.ProcessName == "AccountsPayable" ? AccountsPayableStandardAttributes.DueDate.Name : null );
			if ( dueDate == null )
				return result.AddErrorMessage( "DueDate is null" );

			result.CheckForCaseColumn( caseView.CaseTable.Log, dueDate );

			result.CheckForActivity( caseView, AccountsPayableStandardActivities.PayInvoice.Name );

			return result;
		}
	

		/// <summary>
		/// Gives no English description; callers get null.
		/// </summary>
		public string ToEnglish( valdetor.Engine.Model.Super.SuperCaseView caseView )
		{
			return null;
		}

		/// <summary>
		/// Validation and suggestions are not supported and always report NotImplemented.
		/// </summary>
		public ValidationAndSuggestionReturn ValidateAndSuggest( valdetor.Engine.Model.Super.SuperCaseView caseView )
		{
			return new ValidationAndSuggestionReturn( ValidationAndSuggestionResultEnum.NotImplemented );
		}

		public CalculatorPaymentSummaryOutput Calculate( valdetor.Engine.Model.Super.SuperCaseView caseView )
		{
			// Any other process name returns an error output with no tables and no bucket views.
			if ( caseView.Log.ProcessName == "AccountsPayable" )
			{
				_invoicePaidDate = AccountsPayableStandardAttributes.InvoicePaidDate.Name;
				_paymentTimeliness = AccountsPayableStandardAttributes.PaymentTimeliness.Name;
				_dueDate = AccountsPayableStandardAttributes.DueDate.Name;
			}
			else
			{
				CalculatorPaymentSummaryOutput errorOutput = new CalculatorPaymentSummaryOutput
				{
					OperatorName = "CalulcatorPaymentSummary",
					RemovedCaseView = null,
					InvoicesCaseView = caseView,
					Result = new CalculatorResult( BlockResultTypeEnum.Error )
				};
				errorOutput.Result.AddErrorMessage( "Unknown process type: " + caseView.Log.ProcessName );
				return errorOutput;
			}

			// === Main Summary Table ===
			var mainTable = new System.Data.DataTable( "Main" );
			mainTable.Columns.Add( "Name", typeof( string ) );
			mainTable.Columns.Add( "Value", typeof( int ) );
			// Percent is the bucket count divided by the total row count, so 3 of 4 invoices gives
			// 0.75.
			mainTable.Columns.Add( "Percent", typeof( double ) ); // e.g. 0.75 for 75%

			var allRows = caseView.Rows;
			// Every percentage uses this as its denominator, including those in the sub-tables.
			int totalInvoices = allRows.Count;

			// === Compute Buckets ===
			var paidRows = allRows
				.Select( c => new { c, invoicePaidDate = c.GetValue( _invoicePaidDate ) as DateTime? } )
				.Where( a => a.invoicePaidDate != null )
				.Select( a => a.c )
				.ToArray();

			// A paid date value that is not a DateTime counts as unpaid here.
			var unpaidRows = allRows
				.Select( c => new { c, invoicePaidDate = c.GetValue( _invoicePaidDate ) as DateTime? } )
				.Where( a => a.invoicePaidDate == null )
				.Select( a => a.c )
				.ToArray();

			var curTime = caseView.Log.GetCompanyCurrentDate();

			// An invoice whose due date equals the current date is not overdue; it falls in
			// unpaidNotDue instead.
			var unpaidOverdue = unpaidRows
				.Select( c => new { c, dueDate = c.GetValue( _dueDate ) as DateTime? } )
				.Where( a => a.dueDate != null && curTime > a.dueDate )
				.Select( a => a.c )
				.ToArray();

			// Takes rows from the whole view, so this bucket holds both paid and unpaid invoices.
			var noDueDate = allRows.Where( c => c.GetValue( _dueDate ) == null ).ToArray();

			var paidNoDueDate = noDueDate
				.Select( c => new { c, invoicePaidDate = c.GetValue( _invoicePaidDate ) as DateTime? } )
				.Where( a => a.invoicePaidDate != null )
				.Select( a => a.c )
				.ToArray();

			// Left as a lazy sequence, so it is counted and enumerated again when the output view
			// is built.
			var unpaidNoDueDate = noDueDate.Except( paidNoDueDate );

			var unpaidNotDue = unpaidRows
				.Select( c => new { c, dueDate = c.GetValue( _dueDate ) as DateTime? } )
				.Where( a => a.dueDate != null && curTime <= a.dueDate ) // must have due date
				.Select( a => a.c )
				.ToArray();

			var paidWithDueDate = paidRows
				.Select( c => new { c, dueDate = c.GetValue( _dueDate ) as DateTime? } )
				.Where( a => a.dueDate != null ) // must have due date
				.Select( a => a.c )
				.ToArray();

			// Timeliness is read through dynamic binding, so the comparison with zero follows the
			// stored value's own type; positive means late, negative early and zero on time. A
			// paid invoice with a due date but no timeliness value lands in none of these three
			// buckets.
			var paidLate = paidWithDueDate
				.Select( c => new { c, paymentTimeliness = (dynamic)c.GetValue( _paymentTimeliness ) } ) // grab status even if unset
				.Where( a => a.paymentTimeliness is not null && a.paymentTimeliness > 0 )
				.Select( a => a.c )
				.ToArray();

			var paidEarly = paidWithDueDate
				.Select( c => new { c, paymentTimeliness = (dynamic)c.GetValue( _paymentTimeliness ) } ) // grab status even if unset
				.Where( a => a.paymentTimeliness is not null && a.paymentTimeliness < 0 )
				.Select( a => a.c )
				.ToArray();

			var paidOnTime = paidWithDueDate
				.Select( c => new { c, paymentTimeliness = (dynamic)c.GetValue( _paymentTimeliness ) } ) // grab status even if unset
				.Where( a => a.paymentTimeliness is not null && a.paymentTimeliness == 0 )
				.Select( a => a.c )
				.ToArray();

			// === Sub-Tables ===
			var paidTable = new System.Data.DataTable( "Paid" );
			paidTable.Columns.Add( "Name", typeof( string ) );
			paidTable.Columns.Add( "Value", typeof( int ) );
			paidTable.Columns.Add( "Percent", typeof( double ) );

			// Each sub-table row states its bucket as a share of all invoices, not of paid or
			// unpaid invoices alone.
			AddRow( paidTable, "Paid early", paidEarly.Length, totalInvoices );
			AddRow( paidTable, "Paid on time", paidOnTime.Length, totalInvoices );
			AddRow( paidTable, "Paid late", paidLate.Length, totalInvoices );
			AddRow( paidTable, "Paid - no due date", paidNoDueDate.Length, totalInvoices );

			var unpaidTable = new System.Data.DataTable( "Unpaid" );
			unpaidTable.Columns.Add( "Name", typeof( string ) );
			unpaidTable.Columns.Add( "Value", typeof( int ) );
			unpaidTable.Columns.Add( "Percent", typeof( double ) );

			AddRow( unpaidTable, "Unpaid - overdue", unpaidOverdue.Length, totalInvoices );
			AddRow( unpaidTable, "Unpaid - not due", unpaidNotDue.Length, totalInvoices );
			AddRow( unpaidTable, "Unpaid - no due date", unpaidNoDueDate.Count(), totalInvoices );

			var paidUnpaidTable = new System.Data.DataTable( "Paid and Unpaid" );
			paidUnpaidTable.Columns.Add( "Name", typeof( string ) );
			paidUnpaidTable.Columns.Add( "Value", typeof( int ) );
			paidUnpaidTable.Columns.Add( "Percent", typeof( double ) );

			// Paid rows are copied first, then unpaid rows, so this table lists all seven buckets
			// in that order.
			AddTable( paidUnpaidTable, paidTable );
			AddTable( paidUnpaidTable, unpaidTable );

			// === Add to Main ===
			AddRow( mainTable, "Total invoices", totalInvoices, totalInvoices );
			AddRow( mainTable, "Total paid", paidRows.Length, totalInvoices );
			// Main ends up with the two totals followed by the seven bucket rows copied from the
			// combined table.
			AddTable( mainTable, paidUnpaidTable );

			// === Final Output ===
			var output = new CalculatorPaymentSummaryOutput
			{
				OperatorName = "CalulcatorPaymentSummary",
				Tables = new[] { mainTable, paidTable, unpaidTable, paidUnpaidTable },
				RemovedCaseView = null,
				InvoicesCaseView = caseView,
				PaidInvoicesCaseView = new SuperCaseView( caseView.CaseTable, paidRows ),
				NoDueDateCaseView = new SuperCaseView( caseView.CaseTable, noDueDate ),
				UnpaidNotDueCaseView = new SuperCaseView( caseView.CaseTable, unpaidNotDue ),
				UnpaidOverdueCaseView = new SuperCaseView( caseView.CaseTable, unpaidOverdue ),
				PaidLateCaseView = new SuperCaseView( caseView.CaseTable, paidLate ),
				PaidOnTimeCaseView = new SuperCaseView( caseView.CaseTable, paidOnTime ),
				PaidEarlyCaseView = new SuperCaseView( caseView.CaseTable, paidEarly ),
				PaidNoDueDateCaseView = new SuperCaseView( caseView.CaseTable, paidNoDueDate ),
				UnpaidNoDueDateCaseView = new SuperCaseView( caseView.CaseTable, unpaidNoDueDate )

				};
			// A failing progress handler is logged and does not stop the output from being
			// returned.
			try
			{
				ProgressEvent?.Invoke( 100 );
			}
			catch ( Exception error )
			{
				Log.Error( error, error.Message ?? "" );
			}

			return output;
		}

		/// <summary>
		/// Copies values by column position up to the target's column count; both tables use the
		/// same three columns, so the values stay aligned.
		/// </summary>
		private static void AddTable( System.Data.DataTable mainTable, System.Data.DataTable addTable )
		{
			foreach ( System.Data.DataRow row in addTable.Rows )
			{
				var newRow = mainTable.NewRow();
				for ( var i = 0; i < mainTable.Columns.Count; i++ )
				{
					newRow[ i ] = row[ i ];
				}
				mainTable.Rows.Add( newRow );
			}
		}
		/// <summary>
		/// Fills Name, Value and Percent by position, for example 3 of 12 invoices stores 3 and
		/// 0.25.
		/// </summary>
		private static void AddRow( System.Data.DataTable table, string name, int count, int totalInvoices )
		{
			var row = table.NewRow();
			row[ 0 ] = name;
			row[ 1 ] = count;
			if ( totalInvoices > 0 )
			{
				row[ 2 ] = (double)count / totalInvoices;
			}
			else
			{
				// An empty view stores 0 rather than the NaN that 0.0 / 0 would give.
				row[ 2 ] = 0;
			}

			table.Rows.Add( row );
		}

		/// <summary>
		/// There are no settings to save, so an empty string is returned.
		/// </summary>
		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// There are no settings to restore, so the text is ignored.
		/// </summary>
		public void LoadSettingsFromText( string text )
		{
		}
	}
}
