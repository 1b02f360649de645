using Microsoft.EntityFrameworkCore;
using valdetor.DataDesigner.Common.Models;

namespace valdetor.DataDesigner.Common.Database
{
    /// <summary>
    /// The tenant's data-designer database: one SQLite file. Each GetContext call opens a new
    /// context that the caller disposes; the data-source table is created on first use.
    /// </summary>
    public class ValdetorDataDesignerDatabase
    {
        public string DatabasePath { get; }

        public ValdetorDataDesignerDatabase(string databasePath)
        {
            DatabasePath = databasePath;
        }

        public ValdetorDataDesignerTenantContext GetContext()
        {
            var options = new DbContextOptionsBuilder<ValdetorDataDesignerTenantContext>()
                .UseSqlite($"Data Source={DatabasePath}")
                .Options;
            var context = new ValdetorDataDesignerTenantContext(options);
            context.Database.ExecuteSqlRaw(
                "CREATE TABLE IF NOT EXISTS TblEtlDatasource (" +
                "EtlDatasourceId TEXT NOT NULL PRIMARY KEY, DatasourceName TEXT NOT NULL, " +
                "DatasourceType TEXT NOT NULL, ConnectionString TEXT NOT NULL, Description TEXT NULL, " +
                "CreatedBy TEXT NOT NULL)");
            return context;
        }
    }

    /// <summary>
    /// EF Core context over the tenant data-designer database.
    /// </summary>
    public class ValdetorDataDesignerTenantContext : DbContext
    {
        public ValdetorDataDesignerTenantContext(DbContextOptions<ValdetorDataDesignerTenantContext> options) : base(options)
        {
        }

        public DbSet<TblEtlDatasource> TblEtlDatasources { get; set; } = null!;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TblEtlDatasource>(entity =>
            {
                entity.ToTable("TblEtlDatasource");
                entity.HasKey(e => e.EtlDatasourceId);
            });
        }
    }
}
