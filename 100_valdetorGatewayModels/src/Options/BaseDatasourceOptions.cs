/*
 * Base class that gives options types a DatasourceName; WarehouseOptions derives from it.
 */
namespace valdetor.Gateway.Models.Options
{
    public class BaseDatasourceOptions
    {
        public string DatasourceName { get; set; }
    }
}
