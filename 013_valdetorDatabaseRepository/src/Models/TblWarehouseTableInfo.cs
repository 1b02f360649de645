/*
 * Carries three strings: a system, a table name and free-form info; no key property.
 */
namespace valdetor.DatabaseRepository.Models
{
    public class TblWarehouseTableInfo
    {
        public string System { get; set; }
        public string TableName { get; set; }
        public string Info { get; set; }

        public TblWarehouseTableInfo()
        {

        }
    }
}
