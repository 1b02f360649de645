// A stand-in for the package NReco.Csv (its CsvWriter), which no registry serves: the members its callers
// use, writing through the CsvHelper package. Each record reaches the given TextWriter when it ends, as the
// callers dispose only their TextWriter.
using System;
using System.IO;
using System.Text;
using CsvHelperWriter = CsvHelper.CsvWriter;
using CsvHelperWriterOptions = CsvHelper.CsvWriterOptions;

namespace NReco.Csv
{
    /// <summary>Writes delimited text field by field, quoting the fields that need it.</summary>
    public class CsvWriter
    {
        private readonly CsvHelperWriter writer;

        public CsvWriter(TextWriter wr) : this(wr, ",") { }

        public CsvWriter(TextWriter wr, string delimiter)
        {
            var options = new CsvHelperWriterOptions
            {
                Separator = delimiter[0],
                ValidateFieldCount = false,
            };
            writer = CsvHelperWriter.Create(new PassOnWriter(wr), options, true);
        }

        public void WriteField(string field) => writer.WriteField(field ?? string.Empty);

        /// <summary>Ends the record and hands it to the TextWriter.</summary>
        public void NextRecord()
        {
            writer.EndRecord();
            writer.Flush();
        }

        /// <summary>Passes text on to the caller's writer; a flush of the CSV buffer leaves the caller's own buffering alone.</summary>
        private sealed class PassOnWriter : TextWriter
        {
            private readonly TextWriter inner;

            public PassOnWriter(TextWriter inner) { this.inner = inner; }

            public override Encoding Encoding => inner.Encoding;
            public override void Write(char value) => inner.Write(value);
            public override void Write(char[] buffer, int index, int count) => inner.Write(buffer, index, count);
            public override void Write(ReadOnlySpan<char> buffer) => inner.Write(buffer);
            public override void Write(string value) => inner.Write(value);
            public override void Flush() { }
        }
    }
}
