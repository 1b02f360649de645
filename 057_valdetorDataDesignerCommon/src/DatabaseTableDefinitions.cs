public static class DatabaseTableDefinitions
{
    /// <summary>
    /// IF NOT EXISTS makes this safe to run on every startup; the name is the primary key, so each
    /// datasource name can exist once.
    /// </summary>
    public static string GetCreateTblEtlDatasourceCommand() 
    {
        return @"CREATE TABLE IF NOT EXISTS tbl_etl_datasource (
    datasource_name TEXT NOT NULL PRIMARY KEY,
    datasource_type TEXT NOT NULL,
    connection_string TEXT NOT NULL,
    description TEXT,
    created_by TEXT
);";
    }

    /// <summary>
    /// The method name differs from the table it creates, tbl_cyranex_api_key, keyed by name.
    /// </summary>
    public static string GetCreateTblCyraNexTenantsCommand()
    {
        return @"CREATE TABLE IF NOT EXISTS tbl_cyranex_api_key (
    name TEXT NOT NULL PRIMARY KEY,
    api_base_url TEXT NOT NULL,
    api_key TEXT NOT NULL,
    tenant_id TEXT NOT NULL,
    project_id TEXT NOT NULL
);";
    }
}
