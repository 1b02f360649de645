using valdetor.Engine.TranformData.Documentation;
using NanoXLSX;

namespace valdetor.DataDesigner.Common;

/// <summary>
/// Builds one workbook with a sheet per JSON file, case attributes first, then activities, each
/// group sorted by file name.
/// </summary>
public static class JsonToExcelConverterWithNanoXLSX
{
    public static void ConvertJsonFilesToExcel(string documentationDirectory, string outputExcelFile) 
    {
        // Create a new workbook with NanoXLSX
        Workbook workbook = new Workbook();

        // Get all JSON files and order by filename
        var directory = Path.Combine(documentationDirectory, "CaseAttributes");
        // Both subfolders must exist; EnumerateFiles throws otherwise and no workbook is saved.
        var caseJsonFiles = Directory.EnumerateFiles(directory, "*.json").Order().ToList();

        // do the same for activities in a subfolder
        var activitiesDirectory = Path.Combine(documentationDirectory, "Activities");
        var activitiesJsonFiles = Directory.EnumerateFiles(activitiesDirectory, "*.json").Order().ToList();

        // merge the two lists by adding activitiesJsonFiles to the end of caseJsonFiles
        caseJsonFiles.AddRange(activitiesJsonFiles);
        foreach (var onePath in caseJsonFiles)
        {
            // The placeholder name is used only if reading the JSON fails before the real name is
            // set.
            string sheetName = "New";
            try
            {
                // Read the JSON file using the existing method
                var columnList = ReadJsonColumnInfoHelper.ReadJsonFile(onePath);

                // Create a worksheet for this JSON file
                // Use the filename (without extension) as the sheet name
                sheetName = Path.GetFileNameWithoutExtension(onePath);

                // Ensure sheet name is valid (max 31 characters)
                if (sheetName.Length > 31)
                    sheetName = sheetName.Substring(0, 31);

                // Add a new worksheet with the JSON filename as the sheet name; a name already used
                // (a case attribute and an activity of the same name) gets a number appended
                workbook.AddWorksheet(new Worksheet(sheetName), true);
                sheetName = workbook.CurrentWorksheet.SheetName;

                // AddWorksheet makes the new sheet current, so the cells below land on it.
                var sheet = workbook.CurrentWorksheet;

                // Add headers
                sheet.AddNextCell("ColumnName");
                sheet.AddNextCell("Source");
                sheet.AddNextCell("Notes");
                sheet.GoToNextRow();

                // The width of the columns have to be calculated
                var columnWidth = columnList
                    .Where(x => x.ColumnName != null)
                    .Select(x => x.ColumnName.Length).DefaultIfEmpty(0).Max() + 5;
                // Width is the longest text plus 5; with no values it falls back to 0 + 5 = 5.
                sheet.SetColumnWidth(0, columnWidth);

                columnWidth = columnList
                    .Where(x => x.Source != null)
                    .Select(x => x.Source.Length).DefaultIfEmpty(0).Max() + 5;
                sheet.SetColumnWidth(1, columnWidth);

                columnWidth = columnList
                    .Where(x => x.Notes != null)
                    .Select(x => x.Notes.Length).DefaultIfEmpty(0).Max() + 5;
                // The notes column is capped at 150 because notes can hold whole calculations; for
                // example 400 characters gives 150.
                workbook.CurrentWorksheet.SetColumnWidth(2, Math.Min(150,columnWidth));

                foreach (var columnInfo in columnList)
                {
                    workbook.CurrentWorksheet.AddNextCell(columnInfo.ColumnName);
                    workbook.CurrentWorksheet.AddNextCell(columnInfo.Source);
                    workbook.CurrentWorksheet.AddNextCell(columnInfo.Notes);
                    workbook.CurrentWorksheet.GoToNextRow();
                }
            }
            catch (Exception e)
            {
                // A failure after the sheet was added reuses that sheet; otherwise a sheet is
                // created so the error is still visible.
                if (workbook.Worksheets.Any(x => x.SheetName == sheetName) == false)
                {
                    workbook.AddWorksheet(sheetName);
                }
                // The error text goes at the current cursor, after any rows already written for
                // that file.
                workbook.CurrentWorksheet.AddNextCell("Error processing " + Path.GetFileNameWithoutExtension(onePath) +
                     ": " + e.Message);
            }

        }

        // Save the workbook
        workbook.SaveAs(outputExcelFile);
    }
}
