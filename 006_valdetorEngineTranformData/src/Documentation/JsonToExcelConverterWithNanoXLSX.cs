/*
 * Builds one Excel workbook that documents columns, with one worksheet for each JSON file found in
 * the case-attributes folder and then in the activities folder. Each file is read into ColumnInfo
 * rows by ReadJsonColumnInfoHelper and written below a fixed three-cell header row. Column widths
 * come from the longest text in each column. Tab titles are cut to Excel's 31-character sheet-name
 * limit and made distinct by MakeUniqueTabTitle before each sheet is added. The workbook is saved
 * only once, after every file has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.TranformData.Documentation
{
    using global::NanoXLSX;
    using System.Collections.Generic;
    using System.IO;

    public static class JsonToExcelConverterWithNanoXLSX
    {
        public static void ConvertJsonFilesToExcel(string documentationDirectory, string outputExcelFile)
        {
            // Create a new Excel package
            Workbook workbook = new Workbook( );

            List<string> jsonFileNameList = new();
            string caseAttributesDirectory = Path.Combine(documentationDirectory, TransformProjectSettings.CaseAttributesDirectoryName );

            // Case-attribute sheets come first, then activity sheets; within each folder the files
            // are sorted by path. A missing folder makes EnumerateFiles throw.
            jsonFileNameList.AddRange(Directory.EnumerateFiles(caseAttributesDirectory, "*.json").Order().ToList());

			string activitiesDirectory = Path.Combine(documentationDirectory, TransformProjectSettings.ActivitiesDirectoryName);
			jsonFileNameList.AddRange(Directory.EnumerateFiles(activitiesDirectory, "*.json").Order().ToList());

			// Add worksheets for each JSON file
			foreach ( string jsonFileName in  jsonFileNameList)
            {
                // Read the ColumnInfo list from JSON
                var columnInfo = ReadJsonColumnInfoHelper.ReadJsonFile(jsonFileName);

				string tabTitle = Path.GetFileNameWithoutExtension(jsonFileName);
				if (tabTitle.Length > 31)
					tabTitle = tabTitle.Substring(0, 31);

				// Runs before AddWorksheet; the cell writes below go to CurrentWorksheet and rely
				// on the sheet just added being current.
				tabTitle = MakeUniqueTabTitle(workbook, tabTitle);
				workbook.AddWorksheet( tabTitle );

				// Populate the worksheet with headers and data
				Worksheet currentWorksheet = workbook.CurrentWorksheet;

				currentWorksheet.AddNextCell("ColumnName");
                currentWorksheet.AddNextCell("Source");
                currentWorksheet.AddNextCell("Notes");
                currentWorksheet.GoToNextRow();

                // Width is the longest non-null name plus 5, so a 12-character name gives 17; an
                // empty file gives 0 + 5 = 5.
                int columnNameWidth = columnInfo.Where(x => x.ColumnName != null).Select(x => x.ColumnName.Length).DefaultIfEmpty(0).Max() + 5;
                currentWorksheet.SetColumnWidth( 0, columnNameWidth );
				int sourceWidth = columnInfo.Where(x => x.Source != null).Select(x => x.Source.Length).DefaultIfEmpty(0).Max() + 5;
				currentWorksheet.SetColumnWidth(1, sourceWidth);
				int notesWidth = columnInfo.Where(x => x.Notes != null).Select(x => x.Notes.Length).DefaultIfEmpty(0).Max() + 5;
				// Notes width is capped at 150, so a 400-character note still gets width 150.
				workbook.CurrentWorksheet.SetColumnWidth(2, Math.Min(150, notesWidth));

				foreach ( ColumnInfo info in columnInfo)
                {
                    workbook.CurrentWorksheet.AddNextCell(info.ColumnName);
                    workbook.CurrentWorksheet.AddNextCell(info.Source);
                    workbook.CurrentWorksheet.AddNextCell(info.Notes);
                    workbook.CurrentWorksheet.GoToNextRow();
                }
            }


            // Save the Excel file
            workbook.SaveAs(outputExcelFile);
        }

        /// <summary>
        /// Returns tabTitle if no sheet already has that name, ignoring case. Otherwise it appends
        /// _1, _2 and so on, always cutting from the original title so the suffixes don't pile up
        /// and the result fits in 31 characters. For example, a taken 31-character title becomes
        /// its first 29 characters plus "_1".
        /// </summary>
        private static string MakeUniqueTabTitle(Workbook workbook, string tabTitle)
        {
            string candidate = tabTitle;
            int suffix = 1;
            while (workbook.Worksheets.Any(w => string.Equals(w.SheetName, candidate, StringComparison.OrdinalIgnoreCase)))
            {
                string tail = "_" + suffix++;
                candidate = tabTitle.Substring(0, Math.Min(tabTitle.Length, 31 - tail.Length)) + tail;
            }
            return candidate;
        }
    }
}
