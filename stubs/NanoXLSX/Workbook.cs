// A stand-in for the package NanoXLSX (its Workbook), which no registry serves: the members its callers
// use. Saving and loading the .xlsx file is handed on to the ClosedXML package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using NanoXLSX.Styles;

namespace NanoXLSX
{
    /// <summary>A workbook: its worksheets, the current one, and saving and loading.</summary>
    public class Workbook
    {
        public Workbook() { }

        public Workbook(string sheetName) { AddWorksheet(sheetName); }

        public Workbook(string filename, string sheetName) : this(sheetName) { Filename = filename; }

        public string Filename { get; set; }
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();
        public Worksheet CurrentWorksheet { get; private set; }

        /// <summary>Adds a new worksheet and makes it the current one.</summary>
        public void AddWorksheet(string name) => AddWorksheet(new Worksheet(name), false);

        /// <summary>Adds a worksheet and makes it the current one; sanitize makes its name valid and unique.</summary>
        public void AddWorksheet(Worksheet worksheet, bool sanitizeSheetName)
        {
            if (sanitizeSheetName)
                worksheet.SheetName = SanitizeName(worksheet.SheetName);
            if (Worksheets.Any(w => string.Equals(w.SheetName, worksheet.SheetName, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"A worksheet named '{worksheet.SheetName}' already exists.");
            Worksheets.Add(worksheet);
            CurrentWorksheet = worksheet;
        }

        public Worksheet GetWorksheet(string name) =>
            Worksheets.FirstOrDefault(w => w.SheetName == name) ?? throw new ArgumentException($"No worksheet named '{name}'.");

        public Worksheet GetWorksheet(int index)
        {
            if (index < 0 || index >= Worksheets.Count)
                throw new ArgumentOutOfRangeException(nameof(index), $"The workbook has {Worksheets.Count} worksheet(s).");
            return Worksheets[index];
        }

        public void SaveAs(string filename)
        {
            using var stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            SaveAsStream(stream, true);
        }

        public void SaveAsStream(Stream stream, bool leaveOpen = false)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (var sheet in Worksheets)
                    WriteSheet(workbook.Worksheets.Add(sheet.SheetName), sheet);
                workbook.SaveAs(stream);
            }
            stream.Flush();
            if (!leaveOpen)
                stream.Dispose();
        }

        /// <summary>Loads a workbook. Numbers come back as int when whole, else double; a date or time under a
        /// built-in format comes back as DateTime or TimeSpan, and under a custom format as its serial number,
        /// with the format code on the cell's style.</summary>
        public static Workbook Load(Stream stream)
        {
            var result = new Workbook();
            using var workbook = new XLWorkbook(stream);
            foreach (var xlSheet in workbook.Worksheets)
            {
                var sheet = new Worksheet(xlSheet.Name);
                foreach (var xlCell in xlSheet.CellsUsed(XLCellsUsedOptions.Contents))
                {
                    int column = xlCell.Address.ColumnNumber - 1;
                    int row = xlCell.Address.RowNumber - 1;
                    string format = xlCell.Style.NumberFormat.Format;
                    bool custom = !string.IsNullOrEmpty(format);
                    object value = ReadValue(xlCell, custom);
                    var cell = new Cell(value, Cell.TypeOf(value), column, row);
                    if (custom)
                    {
                        cell.CellStyle = new Style();
                        cell.CellStyle.CurrentNumberFormat.Number = NumberFormat.FormatNumber.custom;
                        cell.CellStyle.CurrentNumberFormat.CustomFormatCode = format;
                    }
                    sheet.Cells[Worksheet.ResolveCellAddress(column, row)] = cell;
                }
                result.Worksheets.Add(sheet);
            }
            result.CurrentWorksheet = result.Worksheets.FirstOrDefault();
            return result;
        }

        private static object ReadValue(IXLCell cell, bool customFormat)
        {
            XLCellValue value = cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Text: return value.GetText();
                case XLDataType.Error: return value.ToString();
                case XLDataType.DateTime when !customFormat: return value.GetDateTime();
                case XLDataType.TimeSpan when !customFormat: return value.GetTimeSpan();
                default:
                    double number = value.GetUnifiedNumber();
                    if (number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue)
                        return (int)number;
                    return number;
            }
        }

        private static void WriteSheet(IXLWorksheet xlSheet, Worksheet sheet)
        {
            if (sheet.DefaultColumnWidth > 0)
                xlSheet.ColumnWidth = sheet.DefaultColumnWidth;
            foreach (var cell in sheet.Cells.Values)
            {
                var xlCell = xlSheet.Cell(cell.RowNumber + 1, cell.ColumnNumber + 1);
                xlCell.Value = ToCellValue(cell.Value);
                if (cell.CellStyle != null)
                    ApplyStyle(xlCell.Style, cell.CellStyle);
            }
            foreach (var (start, end) in sheet.MergedCells)
                xlSheet.Range(start.Row + 1, start.Column + 1, end.Row + 1, end.Column + 1).Merge();
            foreach (var width in sheet.ColumnWidths)
                xlSheet.Column(width.Key + 1).Width = width.Value;
            foreach (var height in sheet.RowHeights)
                xlSheet.Row(height.Key + 1).Height = height.Value;
        }

        private static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null: return Blank.Value;
                case string text: return text;
                case bool flag: return flag;
                case DateTime date: return date;
                case DateTimeOffset offset: return offset.DateTime;
                case TimeSpan span: return span;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static void ApplyStyle(IXLStyle xlStyle, Style style)
        {
            if (style.CurrentFont != null)
            {
                xlStyle.Font.FontName = style.CurrentFont.Name;
                xlStyle.Font.FontSize = style.CurrentFont.Size;
                xlStyle.Font.Bold = style.CurrentFont.Bold;
            }
            if (style.FillColor != null)
                xlStyle.Fill.BackgroundColor = XLColor.FromHtml("#" + style.FillColor);
            if (style.Framed)
                xlStyle.Border.OutsideBorder = XLBorderStyleValues.Thin;
            switch (style.CurrentCellXf.VerticalAlign)
            {
                case CellXf.VerticalAlignValue.top: xlStyle.Alignment.Vertical = XLAlignmentVerticalValues.Top; break;
                case CellXf.VerticalAlignValue.center: xlStyle.Alignment.Vertical = XLAlignmentVerticalValues.Center; break;
                case CellXf.VerticalAlignValue.bottom: xlStyle.Alignment.Vertical = XLAlignmentVerticalValues.Bottom; break;
            }
            if (style.CurrentNumberFormat.IsCustomFormat && !string.IsNullOrEmpty(style.CurrentNumberFormat.CustomFormatCode))
                xlStyle.NumberFormat.Format = style.CurrentNumberFormat.CustomFormatCode;
        }

        private string SanitizeName(string name)
        {
            string clean = string.IsNullOrWhiteSpace(name) ? "Sheet1" : new string(name.Where(ch => "[]*?/\\:".IndexOf(ch) < 0).ToArray());
            if (clean.Length > 31)
                clean = clean.Substring(0, 31);
            string candidate = clean;
            for (int i = 1; Worksheets.Any(w => string.Equals(w.SheetName, candidate, StringComparison.OrdinalIgnoreCase)); i++)
            {
                string suffix = i.ToString();
                candidate = (clean.Length + suffix.Length > 31 ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
            }
            return candidate;
        }
    }
}
