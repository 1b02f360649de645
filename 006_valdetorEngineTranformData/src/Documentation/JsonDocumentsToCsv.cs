namespace valdetor.Engine.TranformData.Documentation
{
    using Newtonsoft.Json;
    using NReco.Csv;
    using System.IO;

    public class JsonDocumentsToCsv
    {
        /// <summary>
        /// Converts a JSON column info file to a CSV file with the same name and a .csv extension.
        /// </summary>
        /// <param name="jsonFile">The path to the input JSON file.</param>
        public static void ConvertJsonToCsv(string jsonFile)
        {
            // Same folder and base name, so docs/Orders.json becomes docs/Orders.csv, overwriting
            // any existing file.
            var csvFile = Path.ChangeExtension(jsonFile, "csv");
            // Read before the CSV is created, so invalid JSON throws without leaving an empty CSV.
            var columnInfo = ReadJsonColumnInfoHelper.ReadJsonFile(jsonFile);

            // Write to CSV file using NRECO
            using (var textWriter = File.CreateText(csvFile))
            {
                // Header order must match the field order written for each row below.
                var csvWriter = new CsvWriter(textWriter);
                // Write the headers
                csvWriter.WriteField("ColumnName");
                csvWriter.WriteField("Source");
                csvWriter.WriteField("Notes");
                csvWriter.NextRecord();
                // Write each column info
                foreach (var info in columnInfo)
                {
                    csvWriter.WriteField(info.ColumnName);
                    csvWriter.WriteField(info.Source);
                    csvWriter.WriteField(info.Notes);
                    csvWriter.NextRecord();
                }
            }
        }
    }

}
