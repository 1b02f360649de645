/*
 * Builds a small in-memory accounts payable log for tests. CreateLogV4_Mandatory gets an empty
 * SuperLog from CreateLog_Mandatory, with an invoice ID column on the case table and six mandatory
 * columns on the event table, and then fills four invoice cases. Each case takes a row from
 * GetNextCase, gets its invoice ID, and receives three events through AddRow, which pulls the next
 * event row tied to that case and writes every event column. FinishTables is called only after all
 * rows are written.
 */
using System;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using AccountsPayableStandardAttributes = valdetor.Engine.Standards.AccountsPayable.AccountsPayableStandardAttributes;
using AccountsPayableStandardActivities = valdetor.Engine.Standards.AccountsPayable.AccountsPayableStandardActivities;

namespace valdetor.Engine.Standards.AccountsPayable.GenerateTestLogs
{
    public class CreateAccountsPayableLogV4
    {
        /// <summary>
        /// Returns a log with four cases, INV001 to INV004, each with Enter, Post and Pay events
        /// timed in days after the invoice document date. The cases differ in event order, lateness
        /// and whether a due date exists.
        /// </summary>
        public static SuperLog CreateLogV4_Mandatory()
        {
            // Passes 4 as the case row count, matching the four cases built below, and 16 as the
            // event row count.
            SuperLog log = CreateLog_Mandatory(4, 16);
            log.ProcessName = AccountsPayableConstants.AccountsPayable;

            var caseRow = log.GetNextCase();
            // eventRow refers to the same case row object, so the invoice ID is stored on the case
            // and not on an event.
            var eventRow = caseRow;
            eventRow.SetValue(AccountsPayableStandardAttributes.InvoiceId.Name, "INV001");

            var invoiceDocumentDate = new DateTime(2020, 1, 1);
            // The due date is the document date plus 30 days. Enter falls on day 5, and Post and
            // Pay both on day 6, so this case runs in order and is paid on time.
            DateTime? dueDate = invoiceDocumentDate.AddDays(30);
            float totalAmountValue = 100.2f;
            string vendor = "Coke";

            AddRow(log, caseRow, AccountsPayableStandardActivities.EnterInvoice.Name, invoiceDocumentDate.AddDays(5), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PostInvoice.Name, invoiceDocumentDate.AddDays(6), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PayInvoice.Name, invoiceDocumentDate.AddDays(6), vendor, dueDate, totalAmountValue, invoiceDocumentDate);

            caseRow = log.GetNextCase();
            eventRow = caseRow;
            eventRow.SetValue(AccountsPayableStandardAttributes.InvoiceId.Name, "INV002");

            invoiceDocumentDate = new DateTime(2020, 3, 1);
            dueDate = invoiceDocumentDate.AddDays(60);
            totalAmountValue = 200.2f;
            vendor = "Pepsi";

            // Pay on day 6 comes before Post on day 8, so this case breaks the Enter, Post, Pay
            // order; its due date is 60 days out.
            AddRow(log, caseRow, AccountsPayableStandardActivities.EnterInvoice.Name, invoiceDocumentDate.AddDays(5), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PayInvoice.Name, invoiceDocumentDate.AddDays(6), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PostInvoice.Name, invoiceDocumentDate.AddDays(8), vendor, dueDate, totalAmountValue, invoiceDocumentDate);

            caseRow = log.GetNextCase();
            eventRow = caseRow;
            eventRow.SetValue(AccountsPayableStandardAttributes.InvoiceId.Name, "INV003");

            invoiceDocumentDate = new DateTime(2020, 4, 1);
            dueDate = invoiceDocumentDate.AddDays(30);
            totalAmountValue = 100.2f;
            vendor = "Coke";

            AddRow(log, caseRow, AccountsPayableStandardActivities.EnterInvoice.Name, invoiceDocumentDate.AddDays(5), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PostInvoice.Name, invoiceDocumentDate.AddDays(6), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            // Pay on day 32 comes two days after the 30-day due date, which makes this the
            // late-payment case.
            AddRow(log, caseRow, AccountsPayableStandardActivities.PayInvoice.Name, invoiceDocumentDate.AddDays(32), vendor, dueDate, totalAmountValue, invoiceDocumentDate);

            caseRow = log.GetNextCase();
            eventRow = caseRow;
            eventRow.SetValue(AccountsPayableStandardAttributes.InvoiceId.Name, "INV004");

            invoiceDocumentDate = new DateTime(2020, 5, 1);
            // With no due date, AddRow passes null as the DueDate of all three events in this
            // case.
            dueDate = null;
            totalAmountValue = 100.2f;
            vendor = "Coke";

            AddRow(log, caseRow, AccountsPayableStandardActivities.EnterInvoice.Name, invoiceDocumentDate.AddDays(5), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PostInvoice.Name, invoiceDocumentDate.AddDays(6), vendor, dueDate, totalAmountValue, invoiceDocumentDate);
            AddRow(log, caseRow, AccountsPayableStandardActivities.PayInvoice.Name, invoiceDocumentDate.AddDays(32), vendor, dueDate, totalAmountValue, invoiceDocumentDate);

            // Called once, after every case and event row has been filled, with runChecks turned
            // off.
            log.FinishTables(runChecks: false);

            return log;
        }

        private static SuperLog CreateLog_Mandatory(int caseRowCount, int eventRowCount)
        {
            // On each table, columns are added before FinishTableSetup is called.
            var log = new SuperLog();

            // The invoice ID column uses TypeEnum.String directly, while the event columns take
            // their types from the standard attribute definitions.
            log.CaseTable.AddColumn(AccountsPayableStandardAttributes.InvoiceId.Name, TypeEnum.String, false);
            log.CaseTable.FinishTableSetup(caseRowCount);

            log.EventTable.AddColumn(AccountsPayableStandardAttributes.ActivityName.Name, AccountsPayableStandardAttributes.ActivityName.DataType, false);
            log.EventTable.AddColumn(AccountsPayableStandardAttributes.ActivityTime.Name, AccountsPayableStandardAttributes.ActivityTime.DataType, false);
            log.EventTable.AddColumn(AccountsPayableStandardAttributes.Vendor.Name, AccountsPayableStandardAttributes.Vendor.DataType, false);
            log.EventTable.AddColumn(AccountsPayableStandardAttributes.DueDate.Name, AccountsPayableStandardAttributes.DueDate.DataType, false);
            log.EventTable.AddColumn(AccountsPayableStandardAttributes.TotalAmountValue.Name, AccountsPayableStandardAttributes.TotalAmountValue.DataType, false);
            log.EventTable.AddColumn(AccountsPayableStandardAttributes.InvoiceDocumentDate.Name, AccountsPayableStandardAttributes.InvoiceDocumentDate.DataType, false);

            log.EventTable.FinishTableSetup(eventRowCount);

            // set the special columns
            log.SetSpecialColumnNames(AccountsPayableStandardAttributes.InvoiceId.Name,
                AccountsPayableStandardAttributes.ActivityTime.Name,
                AccountsPayableStandardAttributes.ActivityName.Name,
                "",
                "",
                "");

            // The special-column call above names the invoice ID, activity time and activity name
            // columns and leaves the other three empty.
            return log;
        }

        /// <summary>
        /// Each call adds one event to curCase. Nullable arguments are passed to SetValue as they
        /// are.
        /// </summary>
        private static void AddRow(SuperLog log, SuperCaseRow curCase, String activityName, DateTime activityTime, String vendor, DateTime? dueDate, float? totalAmountValue, DateTime? invoiceDocumentDate)
        {
            SuperEventRow row = log.GetNextEventRowForACase(curCase);
            row.SetValue(AccountsPayableStandardAttributes.ActivityName.Name, activityName);
            row.SetValue(AccountsPayableStandardAttributes.ActivityTime.Name, activityTime);
            row.SetValue(AccountsPayableStandardAttributes.Vendor.Name, vendor);
            row.SetValue(AccountsPayableStandardAttributes.DueDate.Name, dueDate);
            row.SetValue(AccountsPayableStandardAttributes.TotalAmountValue.Name, totalAmountValue);
            row.SetValue(AccountsPayableStandardAttributes.InvoiceDocumentDate.Name, invoiceDocumentDate);
        }
    }
}
