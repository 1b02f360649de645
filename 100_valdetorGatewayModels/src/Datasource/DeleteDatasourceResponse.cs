/*
 * Result of DeleteDatasourceAsync; unlike the other responses it carries no Datasource.
 */
namespace valdetor.Gateway.Models.Datasource
{
    public class DeleteDatasourceResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
