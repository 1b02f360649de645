/*
 * Names the input file and the CSV columns that hold case id, timestamp, activity, resource and
 * end time.
 */
namespace valdetor.Engine.IO.Csv
{
    public class ImportSettings
    {
        public string Filename { get; set; }

        public string CaseIdColumnName { get; set; }

        public string TimeStampColumnName { get; set; }

        public string ActivityColumnName { get; set; }

        public string ResourceColumnName { get; set; }

        public string EndTimeColumnName { get; set; }

    }
}
