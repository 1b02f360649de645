// A stand-in for the package NReco.Csv (its CsvReader), which no registry serves: the members its callers
// use, reading through the CsvHelper package.
using System.IO;
using CsvHelperReader = CsvHelper.CsvReader;
using CsvHelperReaderOptions = CsvHelper.CsvReaderOptions;

namespace NReco.Csv
{
    /// <summary>Reads a delimited text record by record; every record, the first one too, is a list of fields.</summary>
    public class CsvReader
    {
        private readonly TextReader input;
        private readonly string delimiter;
        private CsvHelperReader reader;

        public CsvReader(TextReader rdr) : this(rdr, ",") { }

        public CsvReader(TextReader rdr, string delimiter)
        {
            input = rdr;
            this.delimiter = delimiter;
        }

        /// <summary>Size in bytes of the read buffer; takes effect when it is set before the first Read.</summary>
        public int BufferSize { get; set; } = 32768;

        /// <summary>The number of fields of the current record.</summary>
        public int FieldsCount => reader == null ? 0 : reader.FieldCount;

        /// <summary>Field <paramref name="idx"/> of the current record.</summary>
        public string this[int idx] => reader.GetString(idx);

        /// <summary>Moves to the next record; false at the end of the input.</summary>
        public bool Read()
        {
            if (reader == null)
            {
                var options = new CsvHelperReaderOptions
                {
                    HasHeader = false,
                    Separator = delimiter[0],
                    BufferSize = BufferSize,
                    FieldCountMismatch = CsvHelper.CsvFieldCountHandling.Allow,
                    MalformedData = CsvHelper.CsvMalformedDataHandling.Recover,
                };
                reader = CsvHelperReader.Create(input, options, true);
            }
            return reader.Read();
        }
    }
}
