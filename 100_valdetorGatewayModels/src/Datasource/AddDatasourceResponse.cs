/*
 * Result of AddDatasourceAsync: a success flag, a message and the added Datasource.
 */
namespace valdetor.Gateway.Models.Datasource
{
    public class AddDatasourceResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public Datasource Datasource { get; set; }
    }
}
