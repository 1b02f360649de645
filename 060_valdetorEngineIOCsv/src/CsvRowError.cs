/*
 * Pairs a row number with the error message for one failed CSV row.
 */
namespace valdetor.Engine.IO.Csv
{
    public class CsvRowError
    {
        public CsvRowError(
            int rowNumber,
            string errorMessage)
        {
            RowNumber = rowNumber;
            ErrorMessage = errorMessage;
        }

        public int RowNumber { get; set; }
        public string ErrorMessage { get; set; }
    }
}
