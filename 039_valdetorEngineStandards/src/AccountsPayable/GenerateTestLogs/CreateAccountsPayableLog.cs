/*
 * Builds a four-invoice accounts payable test log with the same cases, dates, amounts and
 * resources as CreateGenericLogV1. Here every column, including activity name, time, expected
 * order and resource, is named by a payables standard attribute. The public CreateLog lays out the
 * tables through the private overload, adds four events to each of four cases through AddRow, and
 * finishes the tables before returning. Column names written in AddRow must match those declared
 * in the private CreateLog, and the names passed to SetSpecialColumnNames must be among them.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;

namespace valdetor.Engine.Standards.AccountsPayable.GenerateTestLogs
{
	public class CreateAccountsPayableLog
	{
		/// <summary>
		/// Returns a new log on each call. Table setup has to come before any row is taken, and
		/// FinishTables after the last one.
		/// </summary>
		public static SuperLog CreateLog()
		{
			// The counts match the data exactly: four cases of four AddRow calls each makes 16
			// event rows.
			Int32 caseRowCount = 4;
			Int32 eventRowCount = 16;

			var log = CreateLog( caseRowCount, eventRowCount );
			log.ProcessName = "AccountsPayable";

			// Each GetNextCase call starts a new case, and the following AddRow calls with this
			// curCase add their events to it.
			var curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV001" );

			var baseDate = new DateTime( 2020, 1, 1 );
			DateTime? dueDate = baseDate.AddDays( 30 );
			String currency = "USD";
			String paymentTerms = "N30";
			// The double 100.20 is cast to Single, so the amount is kept at single precision.
			Single totalAmount = (Single) ( 100.20 );
			String vendor = "Coke";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// PostInvoice and PayInvoice both fall at base plus 6 days, so they share one
			// timestamp.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV002" );

			baseDate = new DateTime( 2020, 3, 1 );
			dueDate = baseDate.AddDays( 60 );
			currency = "USD";
			paymentTerms = "N60";
			totalAmount = (Single) ( 200.20 );
			vendor = "Pepsi";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// This case adds PayInvoice at day 6 ahead of PostInvoice at day 8, reversing the
			// order of the first case.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 8 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV003" );

			baseDate = new DateTime( 2020, 4, 1 );
			dueDate = baseDate.AddDays( 30 );
			currency = "USD";
			paymentTerms = "N30";
			totalAmount = (Single) ( 100.20 );
			vendor = "Coke";

			// Resources are set from this case onward; the first two cases pass null.
			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, "Peter", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null,null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// Payment at base plus 32 days lands two days past the due date of base plus 30.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 32 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV004" );

			baseDate = new DateTime( 2020, 5, 1 );
			// The last case has a null due date on all four events.
			dueDate = null;
			currency = "USD";
			paymentTerms = "N30";
			totalAmount = (Single) ( 100.20 );
			vendor = "Coke";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, "Peter", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 32 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			// Runs after all 16 event rows and 4 case rows have been filled.
			log.FinishTables( false );
			return log;
		}

		/// <summary>
		/// Declares the case column and twelve event columns, sizes each table, and then assigns
		/// the special columns. The case table is finished before any event column is added.
		/// </summary>
		private static SuperLog CreateLog( Int32 caseRowCount, Int32 eventRowCount )
		{
			var log = new SuperLog( );
			log.CaseTable.AddColumn( AccountsPayableStandardAttributes.InvoiceId.Name, TypeEnum.String, false );
			log.CaseTable.FinishTableSetup( caseRowCount );

			// The first four event columns are the ones later passed to SetSpecialColumnNames as
			// the activity name, activity time, resource and expected order columns.
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.ActivityName.Name, TypeEnum.String, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.ActivityTime.Name, TypeEnum.DateTime, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.ExpectedOrder.Name, TypeEnum.Int32, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.Resource.Name, TypeEnum.String, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.Vendor.Name, TypeEnum.String, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.DueDate.Name, TypeEnum.DateTime, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.TotalAmountValue.Name, TypeEnum.Single, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.Currency.Name, TypeEnum.String, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.PaymentTerms.Name, TypeEnum.String, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.DiscountRate.Name, TypeEnum.Single, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.CashDiscountAmount.Name, TypeEnum.Single, false );
			log.EventTable.AddColumn( AccountsPayableStandardAttributes.DiscountDate.Name, TypeEnum.DateTime, false );

			// Called after the last AddColumn so the row count applies to the full set of event
			// columns.
			log.EventTable.FinishTableSetup( eventRowCount );

			// Arguments follow the same positions as in the generic variant: case id, activity
			// time, activity name and resource. An empty string fills the fifth position, and
			// expected order comes last.
			log.SetSpecialColumnNames( AccountsPayableStandardAttributes.InvoiceId.Name, AccountsPayableStandardAttributes.ActivityTime.Name, AccountsPayableStandardAttributes.ActivityName.Name, AccountsPayableStandardAttributes.Resource.Name, "", AccountsPayableStandardAttributes.ExpectedOrder.Name );

			return log;
		}

		/// <summary>
		/// Writes one event for curCase, one SetValue per declared event column. Expected order is
		/// derived from activityName rather than passed in, and every call here gives null for the
		/// three discount values.
		/// </summary>
		private static void AddRow( SuperLog log, SuperCaseRow curCase, String activityName, DateTime? activityTime, String resource, String vendor, DateTime ? dueDate, Single ? totalAmountValue, String currency, String paymentTerms, Single ? discountRate, Single ? cashDiscountAmount, DateTime? discountDate )
		{
			var eventRow = log.GetNextEventRowForACase( curCase );
			eventRow.SetValue( AccountsPayableStandardAttributes.ActivityName.Name, activityName );
			eventRow.SetValue( AccountsPayableStandardAttributes.ActivityTime.Name, activityTime );
			var standardActivities = new AccountsPayableStandardActivities( );
			// A fresh AccountsPayableStandardActivities is created per row, and its
			// GetExpectedOrder maps the activity name to the stored expected order.
			eventRow.SetValue( AccountsPayableStandardAttributes.ExpectedOrder.Name, standardActivities.GetExpectedOrder( activityName ) );
			eventRow.SetValue( AccountsPayableStandardAttributes.Resource.Name, resource );
			eventRow.SetValue( AccountsPayableStandardAttributes.Vendor.Name, vendor );
			eventRow.SetValue( AccountsPayableStandardAttributes.DueDate.Name, dueDate );
			eventRow.SetValue( AccountsPayableStandardAttributes.TotalAmountValue.Name, totalAmountValue );
			eventRow.SetValue( AccountsPayableStandardAttributes.Currency.Name, currency );
			eventRow.SetValue( AccountsPayableStandardAttributes.PaymentTerms.Name, paymentTerms );
			eventRow.SetValue( AccountsPayableStandardAttributes.DiscountRate.Name, discountRate );
			eventRow.SetValue( AccountsPayableStandardAttributes.CashDiscountAmount.Name, cashDiscountAmount );
			eventRow.SetValue( AccountsPayableStandardAttributes.DiscountDate.Name, discountDate );
		}
	}
}
