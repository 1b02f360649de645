/*
 * Adds a database name and local storage settings to the DatasourceName inherited from
 * BaseDatasourceOptions.
 */
namespace valdetor.Gateway.Models.Options.DataWarehouse
{
    public class WarehouseOptions : BaseDatasourceOptions
    {
        public string DatabaseName { get; set; }
        public bool UseLocalStorage { get; set; }
        public string LocalStoragePath { get; set; }
    }
}
