using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// The gateway data sources of a tenant.
	/// </summary>
	public class DatasourceRepository : RepositoryPermissioned<TblGatewayDatasource>
	{
		public DatasourceRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		/// <summary>The tenant's data source of that name (case-insensitive), or null.</summary>
		public async Task<TblGatewayDatasource> GetAllByNameAndTenantId(string datasourceName, Guid tenantId)
		{
			var lowerName = datasourceName?.ToLower();
			return await Context.TblGatewayDatasources
				.FirstOrDefaultAsync(d => d.TenantId == tenantId && d.DatasourceName.ToLower() == lowerName);
		}

		public async Task<List<TblGatewayDatasource>> GetAllByTenantIdAsync(Guid tenantId)
		{
			return await Context.TblGatewayDatasources
				.Where(d => d.TenantId == tenantId)
				.OrderBy(d => d.DatasourceName)
				.ToListAsync();
		}

		/// <summary>The data source, or null when there is none with that id.</summary>
		public async Task<TblGatewayDatasource> GetDatasourceByIdAsync(Guid datasourceId)
		{
			return await Context.TblGatewayDatasources.FirstOrDefaultAsync(d => d.DatasourceId == datasourceId);
		}

		public async Task<TblGatewayDatasource> AddDatasourceAsync(TblGatewayDatasource datasource)
		{
			ArgumentNullException.ThrowIfNull(datasource);
			if (datasource.DatasourceId == Guid.Empty)
			{
				datasource.DatasourceId = Guid.NewGuid();
			}
			if (datasource.DateCreated == default)
			{
				datasource.DateCreated = DateTime.UtcNow;
			}

			Context.TblGatewayDatasources.Add(datasource);
			await Context.SaveChangesAsync();
			return datasource;
		}

		public async Task<TblGatewayDatasource> UpdateAsync(TblGatewayDatasource datasource)
		{
			ArgumentNullException.ThrowIfNull(datasource);
			datasource.DateModified = DateTime.UtcNow;
			Context.TblGatewayDatasources.Update(datasource);
			await Context.SaveChangesAsync();
			return datasource;
		}

		/// <summary>Deletes the data source; false when there was none with that id.</summary>
		public async Task<bool> DeleteDatasourceAsync(Guid datasourceId)
		{
			var datasource = await Context.TblGatewayDatasources.FirstOrDefaultAsync(d => d.DatasourceId == datasourceId);
			if (datasource == null)
			{
				return false;
			}

			Context.TblGatewayDatasources.Remove(datasource);
			await Context.SaveChangesAsync();
			return true;
		}
	}
}
