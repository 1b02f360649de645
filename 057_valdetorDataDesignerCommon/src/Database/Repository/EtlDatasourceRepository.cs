/*
 * Stores and reads ETL data source rows, found by DatasourceName, with each call opening its own
 * tenant context from Database and disposing it before returning. Entities handed back are
 * therefore no longer tracked, so changes to them persist only by passing them to
 * Update(TblEtlDatasource). Name lookups take the first row whose name matches exactly and do
 * nothing when none does. GetConnectionInfo builds on Find and decrypts the stored connection
 * string, so Add and both Update overloads must be given the encrypted form.
 */
using valdetor.DataDesigner.Common.Models;
using valdetor.Compress;

namespace valdetor.DataDesigner.Common.Database.Repository
{
    public class EtlDatasourceRepository
    {
        private ValdetorDataDesignerDatabase Database { get; }

        public EtlDatasourceRepository(ValdetorDataDesignerDatabase database)
        {
            Database = database;
        }

        public List<TblEtlDatasource> GetAllDataSources()
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                // ToList loads every row before the context is disposed at the end of the using
                // block.
                return tenantContext.TblEtlDatasources.ToList();
            }
        }

        public TblEtlDatasource Add(TblEtlDatasource datasource)
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                tenantContext.TblEtlDatasources.Add(datasource);
                tenantContext.SaveChanges();
            }
            // Returns the same instance that was passed in, after SaveChanges has run.
            return datasource;
        }

        public void Update(TblEtlDatasource datasource)
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                // Update attaches the detached entity and marks it modified, so all its columns
                // are written, not just the changed ones.
                tenantContext.TblEtlDatasources.Update(datasource);
                tenantContext.SaveChanges();
            }
        }

        public void Update(string datasourceName, string datasourceType, string connectionString, string description)
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                // The row is tracked by this context, so the property sets below are saved; when
                // no row matches, nothing is written and no error is raised.
                var existing = tenantContext.TblEtlDatasources.FirstOrDefault(d => d.DatasourceName == datasourceName);
                if (existing != null)
                {
                    existing.DatasourceType = datasourceType;
                    existing.ConnectionString = connectionString;
                    existing.Description = description;
                    tenantContext.SaveChanges();
                }
            }
        }

        public TblEtlDatasource? Find(string dataSourceName)
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                // Null when no data source has exactly this name.
                return tenantContext.TblEtlDatasources.FirstOrDefault(d => d.DatasourceName == dataSourceName);
            }
        }

        public bool Delete(string dataSourceName)
        {
            using (ValdetorDataDesignerTenantContext tenantContext = Database.GetContext())
            {
                var datasource = tenantContext.TblEtlDatasources.FirstOrDefault(d => d.DatasourceName == dataSourceName);
                if (datasource != null)
                {
                    tenantContext.TblEtlDatasources.Remove(datasource);
                    tenantContext.SaveChanges();
                    return true;
                }
                // False means no row matched, so nothing was removed.
                return false;
            }
        }

        /// <summary>
        /// Gets the decrypted connection string and connector type for a named data source.
        /// </summary>
        /// <param name="dataSourceName">The datasource name to look up.</param>
        /// <returns>A tuple of (connectionString, connectorType).</returns>
        public (string connectionString, string connectorType) GetConnectionInfo(string dataSourceName)
        {
            var datasource = Find(dataSourceName);
            if (datasource == null)
            {
                throw new InvalidOperationException($"Data source '{dataSourceName}' not found.");
            }

            // A missing type throws here, before any decryption is tried.
            var connectorType = datasource.DatasourceType ?? throw new InvalidOperationException($"Data source '{dataSourceName}' has no connector type configured.");
            var encryptedString = datasource.ConnectionString;
            // The stored value is decrypted with the key and IV held by TenantStorageHelper.
            var decryptedString = EncryptionAesHelper.DecryptStringToString(
                encryptedString,
                TenantStorageHelper.AesEncryptionKey,
                TenantStorageHelper.AesEncryptionIv);

            return (decryptedString, connectorType);
        }
    }
}
