/*
 * Manages ETL data source rows, always scoped to a tenant. It derives from RepositoryBase rather
 * than the permissioned base. AddDataSource gives each new row a fresh Guid and saves it at once.
 * EditDataSource and DeleteDataSource find their row through the tenant-and-id overload of
 * GetEtlDatasource. An id that belongs to another tenant is therefore treated like a missing one
 * and raises ArgumentException.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class EtlDatasourceRepository : RepositoryBase
    {
        public EtlDatasourceRepository(ValdetorContext valdetorContext)
            : base(valdetorContext)
        { }

        public TblEtlDatasource[] GetAll(Guid tenantId)
        {
            // An array filtered by tenant; it is empty, not null, for a tenant with no data
            // sources.
            return Context.TblEtlDatasources
                          .Where(datasource => datasource.TenantId == tenantId)
                          .ToArray();
        }

        public TblEtlDatasource AddDataSource(Guid tenantId, string dataSourceName, string dataSourceType, string connectionString, string description, string createdBy)
        {
            // The id is generated here, so the returned object is the only place the caller learns
            // it.
            var tblNewEtlDatasource = new TblEtlDatasource()
            {
                EtlDatasourceId = Guid.NewGuid(),
                ConnectionString = connectionString,
                Description = description,
                CreatedBy = createdBy,
                DatasourceName = dataSourceName,
                DatasourceType = dataSourceType,
                TenantId = tenantId
            };

            Context.TblEtlDatasources.Add(tblNewEtlDatasource);
            Context.SaveChanges();

            return tblNewEtlDatasource;
        }

        public TblEtlDatasource GetEtlDatasource(Guid tenantId, Guid etlDataSourceId)
        {
            return Context.TblEtlDatasources
                          .Where(datasource => datasource.TenantId == tenantId && datasource.EtlDatasourceId == etlDataSourceId)
                          .FirstOrDefault();
        }

        public TblEtlDatasource GetEtlDatasource(Guid tenantId, string etlDataSourceName)
        {
            // Names are matched exactly; if two sources of the tenant share a name, only the first
            // row found is returned.
            return Context.TblEtlDatasources
                          .Where(datasource => datasource.TenantId == tenantId && datasource.DatasourceName == etlDataSourceName)
                          .FirstOrDefault();
        }

        public TblEtlDatasource EditDataSource(Guid tenantId, Guid etlDataSourceId, string dataSourceName, string dataSourceType, string connectionString, string description)
        {
            // Matching on both tenant and id means a known id under the wrong tenant gives null,
            // and so the exception below.
            var tblEtlDatasource = GetEtlDatasource(tenantId, etlDataSourceId);
            if (tblEtlDatasource == null)
            {
                throw new ArgumentException($"Couldn't find the datasource with ID: {etlDataSourceId}");
            }

            // Every editable field is overwritten with the passed value, including nulls, so
            // callers must send the full record, not just the changes.
            tblEtlDatasource.ConnectionString = connectionString;
            tblEtlDatasource.Description = description;
            tblEtlDatasource.DateModified = DateTime.UtcNow;
            tblEtlDatasource.DatasourceName = dataSourceName;
            tblEtlDatasource.DatasourceType = dataSourceType;
            // This is the same tenant the row was matched on, so the owner never changes here.
            tblEtlDatasource.TenantId = tenantId;

            // The row is already tracked from the lookup; Update marks all of its properties
            // modified, so every column is written on save.
            Context.TblEtlDatasources.Update(tblEtlDatasource);
            Context.SaveChanges();

            return tblEtlDatasource;
        }

        public void DeleteDataSource(Guid tenantId, Guid etlDataSourceId)
        {
            // As in EditDataSource, deleting an id that is missing or belongs to another tenant
            // throws instead of doing nothing.
            var tblEtlDatasource = GetEtlDatasource(tenantId, etlDataSourceId);
            if (tblEtlDatasource == null)
            {
                throw new ArgumentException($"Couldn't find the datasource with ID: {etlDataSourceId}");
            }

            Context.TblEtlDatasources.Remove(tblEtlDatasource);
            Context.SaveChanges();
        }
    }
}
