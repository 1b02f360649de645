namespace valdetor.DatabaseRepository.Models;

using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

public partial class ValdetorContext
{
    /// <summary>
    /// Keys of the tables whose key is not their first "...Id" column: link tables and settings
    /// keyed by their owner and a name.
    /// </summary>
    private static readonly Dictionary<Type, string[]> ExplicitKeys = new()
    {
        [typeof(AspNetUserLogin)] = new[] { nameof(AspNetUserLogin.LoginProvider), nameof(AspNetUserLogin.ProviderKey) },
        [typeof(AspNetUserToken)] = new[] { nameof(AspNetUserToken.UserId), nameof(AspNetUserToken.LoginProvider), nameof(AspNetUserToken.Name) },
        [typeof(TblAppSetting)] = new[] { nameof(TblAppSetting.AppId), nameof(TblAppSetting.SettingKey) },
        [typeof(TblBackgroundRunnerHealth)] = new[] { nameof(TblBackgroundRunnerHealth.RunnerName), nameof(TblBackgroundRunnerHealth.MachineName) },
        [typeof(TblChatNotebookHistory)] = new[] { nameof(TblChatNotebookHistory.ChatSessionId) },
        [typeof(TblDatasetActivityInfo)] = new[] { nameof(TblDatasetActivityInfo.DatasetId), nameof(TblDatasetActivityInfo.ActivityName) },
        [typeof(TblDatasetEdgeInfo)] = new[] { nameof(TblDatasetEdgeInfo.DatasetId), nameof(TblDatasetEdgeInfo.ActivityName1), nameof(TblDatasetEdgeInfo.ActivityName2) },
        [typeof(TblDatasetHistory)] = new[] { nameof(TblDatasetHistory.DatasetId), nameof(TblDatasetHistory.HistoryDateTime) },
        [typeof(TblDatasetVariantInfo)] = new[] { nameof(TblDatasetVariantInfo.DatasetId), nameof(TblDatasetVariantInfo.VariantFullString) },
        [typeof(TblEntityGroup)] = new[] { nameof(TblEntityGroup.EntityId), nameof(TblEntityGroup.GroupId) },
        [typeof(TblEntityLink)] = new[] { nameof(TblEntityLink.SourceObjectId), nameof(TblEntityLink.TargetObjectId) },
        [typeof(TblGatewayJobUpdateDataset)] = new[] { nameof(TblGatewayJobUpdateDataset.JobId), nameof(TblGatewayJobUpdateDataset.DatasetId) },
        [typeof(TblGroupUser)] = new[] { nameof(TblGroupUser.GroupId), nameof(TblGroupUser.UserId) },
        [typeof(TblNotebookExecution)] = new[] { nameof(TblNotebookExecution.NotebookId) },
        [typeof(TblNotificationTracking)] = new[] { nameof(TblNotificationTracking.NotificationId), nameof(TblNotificationTracking.UserId) },
        [typeof(TblProjectSetting)] = new[] { nameof(TblProjectSetting.ProjectId), nameof(TblProjectSetting.SettingKey) },
        [typeof(TblSaasLlmLicenseModel)] = new[] { nameof(TblSaasLlmLicenseModel.LicenseId), nameof(TblSaasLlmLicenseModel.LlmModelId) },
        [typeof(TblSaasUsageRegionTenant)] = new[] { nameof(TblSaasUsageRegionTenant.TenantId) },
        [typeof(TblSaasUsageTenantAdmin)] = new[] { nameof(TblSaasUsageTenantAdmin.TenantId), nameof(TblSaasUsageTenantAdmin.Email) },
        [typeof(TblSecretVault)] = new[] { nameof(TblSecretVault.SecretName) },
        [typeof(TblServerSetting)] = new[] { nameof(TblServerSetting.SettingKey) },
        [typeof(TblTagObject)] = new[] { nameof(TblTagObject.TagId), nameof(TblTagObject.ObjectId) },
        [typeof(TblTenantSetting)] = new[] { nameof(TblTenantSetting.TenantId), nameof(TblTenantSetting.SettingKey) },
        [typeof(TblTenantUserSetting)] = new[] { nameof(TblTenantUserSetting.TenantId), nameof(TblTenantUserSetting.UserId), nameof(TblTenantUserSetting.SettingName) },
        [typeof(TblTinyUrlUser)] = new[] { nameof(TblTinyUrlUser.TinyUrlId), nameof(TblTinyUrlUser.UserId) },
        [typeof(TblUserSetting)] = new[] { nameof(TblUserSetting.UserId), nameof(TblUserSetting.SettingName) },
        [typeof(TblUserTenant)] = new[] { nameof(TblUserTenant.UserId), nameof(TblUserTenant.TenantId) },
        [typeof(TblVersion)] = new[] { nameof(TblVersion.Version) },
        [typeof(TblWarehouseTableInfo)] = new[] { nameof(TblWarehouseTableInfo.System), nameof(TblWarehouseTableInfo.TableName) },
    };

    /// <summary>
    /// Lookup tables whose numeric keys are fixed by the code (role ids, block type ids, entity
    /// type ids, schema version numbers), so the database never numbers them itself.
    /// </summary>
    private static readonly Type[] CodeNumberedKeys = { typeof(TblRole), typeof(TblBlocktype), typeof(TblEntityType), typeof(TblVersion) };

    /// <summary>
    /// The database's naming for every entity not configured above: tbl_* tables and vw_* views
    /// named in snake case after their class, with snake-case columns; AspNet* tables keep the
    /// ASP.NET Core Identity names. Each table gets its key: the explicit one listed above, else its
    /// first "...Id" column. On SQLite the SQL Server-only column defaults are left to the code.
    /// </summary>
    private void ApplySchemaConventions(ModelBuilder modelBuilder)
    {
        ConfigureReferenceNavigations(modelBuilder);

        foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
        {
            var clrType = entityType.ClrType;
            var isView = clrType.Name.StartsWith("Vw", StringComparison.Ordinal);
            var isIdentity = clrType.Name.StartsWith("AspNet", StringComparison.Ordinal);

            if (isView)
            {
                modelBuilder.Entity(clrType).HasNoKey().ToView(ToSnakeCase(clrType.Name));
            }
            else if (entityType.FindPrimaryKey() == null)
            {
                var key = ExplicitKeys.TryGetValue(clrType, out var names) ? names : FirstIdProperty(clrType);
                modelBuilder.Entity(clrType).HasKey(key);
            }

            if (isIdentity)
            {
                continue;
            }

            if (!isView)
            {
                modelBuilder.Entity(clrType).ToTable(ToSnakeCase(clrType.Name));
            }
        }

        foreach (var type in CodeNumberedKeys)
        {
            foreach (var keyProperty in modelBuilder.Model.FindEntityType(type)!.FindPrimaryKey()!.Properties)
            {
                keyProperty.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never;
            }
        }

        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            if (entityType.ClrType.Name.StartsWith("AspNet", StringComparison.Ordinal))
            {
                continue;
            }

            foreach (var property in entityType.GetProperties())
            {
                property.SetColumnName(ToSnakeCase(property.Name));

                // Text and binary columns outside the key may be left empty by the code.
                if (!property.IsKey() && !property.ClrType.IsValueType)
                {
                    property.IsNullable = true;
                }

                if (Database.IsSqlite())
                {
                    var defaultSql = property.GetDefaultValueSql();
                    if (defaultSql != null && (defaultSql.Contains("newid", StringComparison.OrdinalIgnoreCase) || defaultSql.Contains("getutcdate", StringComparison.OrdinalIgnoreCase)))
                    {
                        property.SetDefaultValueSql(defaultSql.Contains("getutcdate", StringComparison.OrdinalIgnoreCase) ? "CURRENT_TIMESTAMP" : null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ties each reference navigation to the foreign key column it is named after ("Tenant" to
    /// TenantId, "CreatedByNavigation" to CreatedBy) and to its inverse on the other side: the
    /// collection named after both ("TblActionCreatedByNavigations"), else the only collection or
    /// reference of this entity there, else none. Navigations named after no column of their
    /// entity are left to EF's conventions.
    /// </summary>
    private static void ConfigureReferenceNavigations(ModelBuilder modelBuilder)
    {
        var entityTypes = modelBuilder.Model.GetEntityTypes().Select(e => e.ClrType).ToHashSet();

        foreach (var dependent in entityTypes.ToList())
        {
            foreach (var navigation in dependent.GetProperties().Where(p => entityTypes.Contains(p.PropertyType)))
            {
                var principal = navigation.PropertyType;
                var baseName = navigation.Name.EndsWith("Navigation", StringComparison.Ordinal)
                    ? navigation.Name[..^"Navigation".Length]
                    : navigation.Name;
                var foreignKey = new[] { navigation.Name + "Id", baseName, baseName + "Id" }
                    .Select(dependent.GetProperty)
                    .FirstOrDefault(p => p != null && !entityTypes.Contains(p.PropertyType) && p.Name != navigation.Name);
                if (foreignKey == null)
                {
                    continue;
                }

                var collectionType = typeof(IEnumerable<>).MakeGenericType(dependent);
                var collections = principal.GetProperties()
                    .Where(p => p.PropertyType != typeof(string) && collectionType.IsAssignableFrom(p.PropertyType))
                    .ToList();
                var references = principal.GetProperties().Where(p => p.PropertyType == dependent).ToList();
                var byName = collections.FirstOrDefault(p => p.Name == dependent.Name + navigation.Name + "s" || p.Name == "Inverse" + navigation.Name);

                var builder = modelBuilder.Entity(dependent).HasOne(principal, navigation.Name);
                if (byName != null || collections.Count == 1)
                {
                    builder.WithMany((byName ?? collections[0]).Name).HasForeignKey(foreignKey.Name);
                }
                else if (references.Count == 1 && collections.Count == 0 && principal != dependent)
                {
                    builder.WithOne(references[0].Name).HasForeignKey(dependent, foreignKey.Name);
                }
                else
                {
                    builder.WithMany().HasForeignKey(foreignKey.Name);
                }
            }
        }
    }

    private static string[] FirstIdProperty(Type clrType)
    {
        var keyTypes = new[] { typeof(Guid), typeof(int), typeof(long), typeof(string), typeof(short), typeof(byte) };
        var property = clrType.GetProperties()
            .FirstOrDefault(p => p.Name.EndsWith("Id", StringComparison.Ordinal) && keyTypes.Contains(p.PropertyType))
            ?? throw new InvalidOperationException($"{clrType.Name} has no key column.");

        return new[] { property.Name };
    }

    /// <summary>"TblPiProject" becomes "tbl_pi_project", "UserAdb2cKey" "user_adb2c_key".</summary>
    internal static string ToSnakeCase(string name)
    {
        var builder = new StringBuilder(name.Length + 8);
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            if (char.IsUpper(c))
            {
                var previous = i > 0 ? name[i - 1] : '\0';
                var next = i + 1 < name.Length ? name[i + 1] : '\0';
                if (i > 0 && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && char.IsLower(next))))
                {
                    builder.Append('_');
                }

                builder.Append(char.ToLowerInvariant(c));
            }
            else
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }
}
