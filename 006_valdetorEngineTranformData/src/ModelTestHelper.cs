/*
 * Builds a fixed in-memory SuperLog of five cases and eleven events for tests. It first declares
 * the case and event columns and closes each table's setup with its row count. It then names the
 * case id, event time and activity columns before any row is filled. Case rows come from
 * GetNextCase, and each event row is requested against the case row it belongs to.
 * FinishTables(false) runs once every value is set. The data mixes nulls, negative and large
 * numbers, repeated activity names, resources differing only by letter case, and event times that
 * are not ordered across cases.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.TranformData
{
    public class ModelTestHelper
    {
        /// <summary>
        /// Returns a new log on each call, so a test may change it freely. The cases hold 3, 3, 1,
        /// 3 and 1 events, which sum to the 11 passed to FinishTableSetup.
        /// </summary>
        public static SuperLog Create_NewFullLogWith5CasesAnd11Events()
        {
            // These counts go to FinishTableSetup and match the rows created below. Keep them in
            // step when adding or removing rows.
            var caseRowCount = 5;
            var eventRowCount = 11;
            var caseColumnName = "CaseId";
            var eventColumnName = "ActivityName";
            var eventTimeColumnName = "ActivityTime";

            SuperLog superLog = new SuperLog();
            superLog.CaseTable.AddColumn(caseColumnName, TypeEnum.String, false);
            superLog.CaseTable.AddColumn("Region", TypeEnum.String, false);
            superLog.CaseTable.AddColumn("Cost", TypeEnum.Double, false);
            superLog.CaseTable.AddColumn("Open", TypeEnum.Boolean, false);
            superLog.CaseTable.AddColumn("Started", TypeEnum.DateTime, false);
            // Each table's columns are all added before its setup is closed with the row count,
            // and no row is requested until both tables are set up.
            superLog.CaseTable.FinishTableSetup(caseRowCount);
            superLog.EventTable.AddColumn(eventColumnName, TypeEnum.String, false);
            superLog.EventTable.AddColumn(eventTimeColumnName, TypeEnum.DateTime, false);
            superLog.EventTable.AddColumn("Value", TypeEnum.Double, false);
            superLog.EventTable.AddColumn("Male", TypeEnum.Boolean, false);
            superLog.EventTable.AddColumn("Resource", TypeEnum.String, false);
            superLog.EventTable.FinishTableSetup(eventRowCount);
            // The argument order is case column, event time column, then activity column, not the
            // order the variables are declared. The last three roles are passed as empty strings.
            superLog.SetSpecialColumnNames(caseColumnName, eventTimeColumnName, eventColumnName, "", "", "");
            var superCaseRow = superLog.GetNextCase();
            superCaseRow.SetValue(caseColumnName, "Case1");
            superCaseRow.SetValue("Region", "Western");
            superCaseRow.SetValue("Cost", 202.5);
            superCaseRow.SetValue("Open", true);
            superCaseRow.SetValue("Started", new DateTime(2019, 1, 1, 10, 11, 12));

            // Event rows are requested against the current superCaseRow, which is what ties these
            // three events to Case1.
            var eventRow = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow.SetValue(eventColumnName, "Alternate");
            eventRow.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 10, 11, 12));
            // Integer literals are passed for the Double column Value here and in later rows.
            eventRow.SetValue("Value", 102);
            eventRow.SetValue("Male", true);
            // Null values appear across the data in Resource, Male, Value, Cost, Open, Started and
            // Region.
            eventRow.SetValue("Resource", null);

            var eventRow1 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow1.SetValue(eventColumnName, "Better");
            eventRow1.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 10, 11, 13));
            eventRow1.SetValue("Value", 1021);
            eventRow1.SetValue("Male", false);
            eventRow1.SetValue("Resource", "Peter");

            var eventRow2 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow2.SetValue(eventColumnName, "Crash");
            eventRow2.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 10, 11, 14));
            eventRow2.SetValue("Value", 1021);
            eventRow2.SetValue("Male", null);
            eventRow2.SetValue("Resource", "Bob");

            // superCaseRow is reassigned for each new case, so the following events attach to
            // Case2.
            superCaseRow = superLog.GetNextCase();
            superCaseRow.SetValue(caseColumnName, "Case2");
            superCaseRow.SetValue("Region", "Eastern");
            // A negative cost, passed as an int.
            superCaseRow.SetValue("Cost", -10);
            superCaseRow.SetValue("Open", false);
            superCaseRow.SetValue("Started", null);

            var eventRow3 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow3.SetValue(eventColumnName, "Deliver");
            // Case2's events fall earlier in the day than Case1's, so sorting by time differs from
            // insertion order.
            eventRow3.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 3, 11, 12));
            eventRow3.SetValue("Value", 9928);
            eventRow3.SetValue("Male", true);
            // "bob" differs from Case1's "Bob" only by letter case.
            eventRow3.SetValue("Resource", "bob");

            var eventRow4 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow4.SetValue(eventColumnName, "Extra Salt");
            eventRow4.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 4, 11, 12));
            eventRow4.SetValue("Value", 12);
            eventRow4.SetValue("Male", false);
            eventRow4.SetValue("Resource", "Peter");

            var eventRow5 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow5.SetValue(eventColumnName, "GreaterValue");
            eventRow5.SetValue(eventTimeColumnName, new DateTime(2019, 1, 1, 5, 11, 12));
            eventRow5.SetValue("Value", 1111);
            eventRow5.SetValue("Male", null);
            eventRow5.SetValue("Resource", "Mark");

            superCaseRow = superLog.GetNextCase();
            superCaseRow.SetValue(caseColumnName, "Case3");
            superCaseRow.SetValue("Region", "Central");
            superCaseRow.SetValue("Cost", null);
            superCaseRow.SetValue("Open", true);
            // Case3's Started value is later than its only event's time.
            superCaseRow.SetValue("Started", new DateTime(2020, 1, 3));

            var eventRow6 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow6.SetValue(eventColumnName, "From Mom");
            eventRow6.SetValue(eventTimeColumnName, new DateTime(2019, 3, 1, 3, 11, 12));
            eventRow6.SetValue("Value", null);
            eventRow6.SetValue("Male", false);
            eventRow6.SetValue("Resource", null);

            superCaseRow = superLog.GetNextCase();
            superCaseRow.SetValue(caseColumnName, "Case4");
            superCaseRow.SetValue("Region", "Eastern");
            superCaseRow.SetValue("Cost", 442.12);
            superCaseRow.SetValue("Open", null);
            superCaseRow.SetValue("Started", new DateTime(2020, 2, 2));

            var eventRow7 = superLog.GetNextEventRowForACase(superCaseRow);
            // The activity name "Better" also appears in Case1 and Case5.
            eventRow7.SetValue(eventColumnName, "Better");
            eventRow7.SetValue(eventTimeColumnName, new DateTime(2019, 4, 1, 3, 11, 12));
            eventRow7.SetValue("Value", null);
            eventRow7.SetValue("Male", null);
            eventRow7.SetValue("Resource", "Mary");

            var eventRow8 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow8.SetValue(eventColumnName, "Test");
            eventRow8.SetValue(eventTimeColumnName, new DateTime(2019, 4, 2, 3, 11, 12));
            eventRow8.SetValue("Value", 267);
            eventRow8.SetValue("Male", true);
            eventRow8.SetValue("Resource", "Mary");

            var eventRow9 = superLog.GetNextEventRowForACase(superCaseRow);
            // "Deliver" also appears in Case2.
            eventRow9.SetValue(eventColumnName, "Deliver");
            eventRow9.SetValue(eventTimeColumnName, new DateTime(2019, 4, 3, 3, 11, 12));
            eventRow9.SetValue("Value", 857);
            eventRow9.SetValue("Male", true);
            eventRow9.SetValue("Resource", "Mary");

            superCaseRow = superLog.GetNextCase();
            superCaseRow.SetValue(caseColumnName, "Case5");
            superCaseRow.SetValue("Region", null);
            superCaseRow.SetValue("Cost", 100000.12);
            superCaseRow.SetValue("Open", true);
            superCaseRow.SetValue("Started", new DateTime(2019, 4, 2, 3, 11, 12));

            var eventRow10 = superLog.GetNextEventRowForACase(superCaseRow);
            eventRow10.SetValue(eventColumnName, "Better");
            // This is the only event time with no time-of-day part, so it falls at midnight.
            eventRow10.SetValue(eventTimeColumnName, new DateTime(2019, 4, 3));
            eventRow10.SetValue("Value", 3776);
            eventRow10.SetValue("Male", false);
            eventRow10.SetValue("Resource", "Peter");

            // Called once, after every case and event value is set, before the log is returned.
            superLog.FinishTables(false);

            return superLog;
        }
    }
}
