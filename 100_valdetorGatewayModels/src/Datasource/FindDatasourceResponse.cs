/*
 * Result of FindDatasourceAsync: success flag, message and the Datasource found.
 */
namespace valdetor.Gateway.Models.Datasource
{
    public class FindDatasourceResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public Datasource Datasource { get; set; }
    }
}
