/*
 * Builds a small in-memory accounts payable log of four invoice cases with four events each. The
 * event activity, time, expected order and resource columns use generic names, while the case
 * column and the invoice detail columns keep their payables standard names. The public CreateLog
 * first calls the private overload to declare every column and size both tables. It then, for each
 * case, takes the next case row, sets its invoice id and adds four events through AddRow, and
 * finishes the tables at the end. AddRow writes columns by name, so its names must match those
 * declared in the private CreateLog.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;

namespace valdetor.Engine.Standards.AccountsPayable
{
    public class CreateGenericLogV1
	{
        /// <summary>
        /// Event column names. The first four are passed to SetSpecialColumnNames in the private
        /// CreateLog, which makes them the activity name, activity time, expected order and
        /// resource columns.
        /// </summary>
        public const String ActivityNameGeneric = "ActivityNameGeneric";
        public const String ActivityTimeGeneric = "ActivityTimeGeneric";
        public const String ExpectedOrderGeneric = "ExpectedOrderGeneric";
        public const String ResourceGeneric = "ResourceGeneric";
        /// <summary>
        /// Further typed event columns, one each for string, DateTime, Single, Double, Int32 and
        /// Int64, declared after the four special ones.
        /// </summary>
        public const String StringName1 = "StringName1";
        public const String DateTime1 = "DateTime1";
        public const String Single1 = "Single1";
        public const String Double1 = "Double1";
        public const String Integer1 = "Integer1";
        public const String Long1 = "Long1";

		/// <summary>
		/// Each call builds and returns a new log. Layout comes first, then case and event rows,
		/// then FinishTables, and this order is needed because rows can only be taken from tables
		/// whose columns are set up.
		/// </summary>
		public static SuperLog CreateLog()
		{
			// These counts match the data below exactly: four GetNextCase calls, each followed by
			// four AddRow calls, gives 4 x 4 = 16 event rows.
			Int32 caseRowCount = 4;
			Int32 eventRowCount = 16;

			var log = CreateLog( caseRowCount, eventRowCount );
			log.ProcessName = "AccountsPayable";

			// GetNextCase hands out the next case row, and every AddRow call that passes this
			// curCase attaches its event to that case.
			var curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV001" );

			var baseDate = new DateTime( 2020, 1, 1 );
			// The due date is the base date plus 30 days, in line with the N30 terms set just
			// below.
			DateTime? dueDate = baseDate.AddDays( 30 );
			String currency = "USD";
			String paymentTerms = "N30";
			// The double literal 100.2 is narrowed to Single, so the stored amount holds single
			// precision rather than the exact decimal value.
			Single totalAmount = (Single)100.2;
			String vendor = "Coke";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// PostInvoice and PayInvoice share the same time here, base date plus 6 days.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV002" );

			baseDate = new DateTime( 2020, 3, 1 );
			dueDate = baseDate.AddDays( 60 );
			currency = "USD";
			paymentTerms = "N60";
			totalAmount = (Single)200.2;
			vendor = "Pepsi";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// In this case PayInvoice is added before PostInvoice, at day 6 and day 8. That is the
			// reverse of the first case, while the expected order column still comes from each
			// activity name.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 6 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 8 ), null, vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV003" );

			baseDate = new DateTime( 2020, 4, 1 );
			dueDate = baseDate.AddDays( 30 );
			currency = "USD";
			paymentTerms = "N30";
			totalAmount = (Single)100.2;
			vendor = "Coke";

			// From this case on every event carries a resource value, whereas the first two cases
			// pass null for it.
			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, "Peter", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			// Payment falls at base plus 32 days, two days after the due date of base plus 30.
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 32 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			curCase = log.GetNextCase( );
			curCase.SetValue( AccountsPayableStandardAttributes.InvoiceId.Name, "INV004" );

			baseDate = new DateTime( 2020, 5, 1 );
			// This case has no due date, so null goes into the due date column of all four of its
			// events.
			dueDate = null;
			currency = "USD";
			paymentTerms = "N30";
			totalAmount = (Single)100.2;
			vendor = "Coke";

			AddRow( log, curCase, AccountsPayableStandardActivities.VendorInvoice.Name, baseDate, "Peter", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.EnterInvoice.Name, baseDate.AddDays( 5 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PostInvoice.Name, baseDate.AddDays( 6 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );
			AddRow( log, curCase, AccountsPayableStandardActivities.PayInvoice.Name, baseDate.AddDays( 32 ), "Mark", vendor, dueDate, totalAmount, currency, paymentTerms, null, null, null );

			// Called only after the last AddRow, once all 4 case rows and 16 event rows are
			// filled.
			log.FinishTables( false );
			return log;
		}

		/// <summary>
		/// Declares one case column and the event columns, fixes each table's row count, and then
		/// names the special columns. Every column is added with false as its third argument.
		/// </summary>
		private static SuperLog CreateLog( Int32 caseRowCount, Int32 eventRowCount )
		{
			var log = new SuperLog( );
            log.CaseTable.AddColumn( AccountsPayableStandardAttributes.InvoiceId.Name, TypeEnum.String, false );
            // The case table is finished with room for caseRowCount rows before the event table is
            // set up.
            log.CaseTable.FinishTableSetup( caseRowCount );

            log.EventTable.AddColumn( ActivityNameGeneric, TypeEnum.String, false );
            log.EventTable.AddColumn( ActivityTimeGeneric, TypeEnum.DateTime, false );
            log.EventTable.AddColumn( ExpectedOrderGeneric, TypeEnum.Int32, false );
            log.EventTable.AddColumn( ResourceGeneric, TypeEnum.String, false );
            log.EventTable.AddColumn( StringName1, TypeEnum.String, false );
            log.EventTable.AddColumn( DateTime1, TypeEnum.DateTime, false );
            log.EventTable.AddColumn( Single1, TypeEnum.Single, false );
            log.EventTable.AddColumn( Double1, TypeEnum.Double, false );
            log.EventTable.AddColumn( Integer1, TypeEnum.Int32, false );
            log.EventTable.AddColumn( Long1, TypeEnum.Int64, false );
            // These columns keep their payables standard names, unlike the generic columns above.
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.Vendor.Name, TypeEnum.String, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.DueDate.Name, TypeEnum.DateTime, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.TotalAmountValue.Name, TypeEnum.Single, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.Currency.Name, TypeEnum.String, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.PaymentTerms.Name, TypeEnum.String, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.DiscountRate.Name, TypeEnum.Single, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.CashDiscountAmount.Name, TypeEnum.Single, false );
            log.EventTable.AddColumn( AccountsPayableStandardAttributes.DiscountDate.Name, TypeEnum.DateTime, false );

            // Called after the last AddColumn, so every event column exists when the table is
            // sized to eventRowCount rows.
            log.EventTable.FinishTableSetup( eventRowCount );

            // The empty string leaves the fifth special column unassigned. The case column keeps
            // its payables standard name; the event special columns take the generic names.
            log.SetSpecialColumnNames( AccountsPayableStandardAttributes.InvoiceId.Name, ActivityTimeGeneric, ActivityNameGeneric, ResourceGeneric, "", ExpectedOrderGeneric );

			return log;
		}

		/// <summary>
		/// Fills one event row for curCase. The expected order value is not a parameter; it is
		/// looked up from activityName, so it always agrees with the activity. Every call in this
		/// class passes null for the three discount values.
		/// </summary>
		private static void AddRow( SuperLog log, SuperCaseRow curCase, String activityName, DateTime? activityTime, String resource, String vendor, DateTime? dueDate, Single? totalAmountValue, String currency, String paymentTerms, Single? discountRate, Single? cashDiscountAmount, DateTime? discountDate )
		{
			// Takes the next event row and ties it to curCase, so events are stored in the order
			// of the AddRow calls.
			var eventRow = log.GetNextEventRowForACase( curCase );
			eventRow.SetValue( ActivityNameGeneric, activityName );
			eventRow.SetValue( ActivityTimeGeneric, activityTime );
			// A new lookup object is made for each row. Its GetExpectedOrder turns the activity
			// name into the value stored in the expected order column.
			var standardActivities = new AccountsPayableStandardActivities( );
			eventRow.SetValue( ExpectedOrderGeneric, standardActivities.GetExpectedOrder( activityName ) );
			eventRow.SetValue( ResourceGeneric, resource );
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
