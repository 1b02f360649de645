/*
 * Wraps a ClosedXML workbook so it can be loaded from a stream, a file path or a byte array,
 * handed out as its first worksheet, and written back to a file, stream or byte array. The
 * worksheet and save methods check Data before use, because it is a public settable property that
 * may be null. The byte-array loader passes the workbook through a second memory stream before
 * keeping it.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace valdetor.Engine.IO.Excel
{
    public class ValdetorExcelWorkBook
    {
        // Properties
        public XLWorkbook Data { get; set; }

        // Static Methods
        public static ValdetorExcelWorkBook Load(Stream fileStream)
        {
            return new ValdetorExcelWorkBook
            {
                Data = new XLWorkbook(fileStream)
            };
        }

        public static ValdetorExcelWorkBook Load(string filePath)
        {
            XLWorkbook workbook = new XLWorkbook(filePath);
            return new ValdetorExcelWorkBook
            {
                Data = workbook
            };
        }

        public static ValdetorExcelWorkBook LoadFromBinary(byte[] binaryData)
        {
            // The input stream and import workbook are disposed when these blocks end, but the
            // returned workbook reads from cleanStream, which is not disposed here and stays with
            // the new instance.
            using (MemoryStream ms = new MemoryStream(binaryData))
            using (XLWorkbook importWorkbook = new XLWorkbook(ms))
            {
                // Save to a new memory stream to force a readable format
                MemoryStream cleanStream = new MemoryStream();
                importWorkbook.SaveAs(cleanStream);
                // SaveAs leaves the position at the end, so it must be rewound before the reload
                // reads it.
                cleanStream.Position = 0;

                // Reload from clean stream
                XLWorkbook cleanWorkbook = new XLWorkbook(cleanStream);
                return new ValdetorExcelWorkBook
                {
                    Data = cleanWorkbook
                };
            }
        }

        // Methods
        public ValdetorExcelWorksheet GetFirstSheet()
        {
            if (Data == null)
                throw new ArgumentNullException(nameof(Data));

            // A workbook with no sheets throws instead of returning a wrapper with null Data.
            IXLWorksheet ws = Data.Worksheets.FirstOrDefault();
            if (ws == null)
                throw new InvalidOperationException("The workbook does not contain any worksheets.");

            return new ValdetorExcelWorksheet
            {
                Data = ws
            };
        }

        public void SaveAs(string fileName)
        {
            if (Data == null)
                throw new InvalidOperationException("Data is null, not a valid workbook");

            Data.SaveAs(fileName);
        }

        public void SaveAs(Stream stream)
        {
            if (Data == null)
                throw new InvalidOperationException("Data is null, not a valid workbook");

            Data.SaveAs(stream);
        }

        public byte[] SaveAsBinary()
        {
            if (Data == null)
                throw new InvalidOperationException("Data is null, not a valid workbook");

            using (MemoryStream stream = new MemoryStream())
            {
                Data.SaveAs(stream);
                // ToArray copies the written bytes, so the array stays usable after the stream is
                // disposed.
                return stream.ToArray();
            }
        }
    }
}
