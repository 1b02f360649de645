/*
 * Reads a read-only SQLite catalogue of ERP systems, their business processes, tables, columns and
 * foreign-key links, and maps each result row onto plain model objects. One connection is opened
 * in the constructor and held for the object's lifetime. Every public query creates its own
 * command and reader on that connection, so the instance must be disposed once the caller is done.
 * Lookups accept loose input: system names are compared after separators are stripped, and process
 * names go through a static alias table to short process IDs. For fingerprinting, static indicator
 * tables, naming patterns and convention texts keyed by system ID fill in when the database has
 * nothing for a system.
 */
using Microsoft.Data.Sqlite;
using valdetor.SemanticKernel.DataDesigner.Knowledge.Models;

namespace valdetor.SemanticKernel.DataDesigner.Knowledge;

/// <summary>
/// Repository for querying ERP system knowledge from the embedded SQLite database.
/// </summary>
public class ErpKnowledgeRepository : IDisposable
{
    /// <summary>
    /// Opened by either constructor and shared by every query method; it is released only through
    /// Dispose.
    /// </summary>
    private readonly SqliteConnection _connection;
    /// <summary>
    /// Set on the first Dispose so that later calls do nothing.
    /// </summary>
    private bool _disposed;

    // Process alias mappings
    private static readonly Dictionary<string, string> ProcessAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        // AP aliases
        ["accounts payable"] = "AP",
        ["ap"] = "AP",
        ["vendor"] = "AP",
        ["vendors"] = "AP",
        ["vendor bills"] = "AP",
        ["vendor invoices"] = "AP",
        ["payables"] = "AP",
        ["supplier"] = "AP",
        ["suppliers"] = "AP",

        // AR aliases
        ["accounts receivable"] = "AR",
        ["ar"] = "AR",
        ["customer invoices"] = "AR",
        ["receivables"] = "AR",
        ["collections"] = "AR",

        // P2P aliases
        ["purchase to pay"] = "P2P",
        ["purchase-to-pay"] = "P2P",
        ["p2p"] = "P2P",
        ["procure to pay"] = "P2P",
        ["procure-to-pay"] = "P2P",
        ["procurement"] = "P2P",
        ["purchasing"] = "P2P",
        ["purchase orders"] = "P2P",
        ["po"] = "P2P",

        // O2C aliases
        ["order to cash"] = "O2C",
        ["order-to-cash"] = "O2C",
        ["o2c"] = "O2C",
        ["otc"] = "O2C",
        ["sales"] = "O2C",
        ["sales orders"] = "O2C",
        ["so"] = "O2C",
        ["quote to cash"] = "O2C",
        ["quote-to-cash"] = "O2C",

        // GL aliases
        ["general ledger"] = "GL",
        ["gl"] = "GL",
        ["ledger"] = "GL",
        ["journal entries"] = "GL",
        ["journals"] = "GL",
        ["financials"] = "GL",
        ["accounting"] = "GL",

        // INV aliases
        ["inventory"] = "INV",
        ["inv"] = "INV",
        ["stock"] = "INV",
        ["warehouse"] = "INV",

        // PROD aliases
        ["production"] = "PROD",
        ["prod"] = "PROD",
        ["manufacturing"] = "PROD",
        ["shop floor"] = "PROD",

        // FA aliases
        ["fixed assets"] = "FA",
        ["fa"] = "FA",
        ["assets"] = "FA",

        // PM aliases
        ["project management"] = "PM",
        ["pm"] = "PM",
        ["projects"] = "PM",

        // CO aliases
        ["cost accounting"] = "CO",
        ["co"] = "CO",
        ["costing"] = "CO",
        ["controlling"] = "CO",
    };

    // System indicator tables for fingerprinting
    private static readonly Dictionary<string, string[]> SystemIndicatorTables = new()
    {
        ["DYNAMICS_AX"] = ["VendTable", "CustTable", "SalesTable", "PurchTable", "LedgerJournalTable"],
        ["SAP_ECC"] = ["LFA1", "KNA1", "BKPF", "VBAK", "EKKO", "MARA"],
        ["ORACLE_EBS"] = ["AP_INVOICES_ALL", "PO_HEADERS_ALL", "OE_ORDER_HEADERS_ALL", "AR_CASH_RECEIPTS_ALL"],
        ["NETSUITE"] = ["transaction", "transactionline", "customer", "vendor", "item"],
        ["JD_EDWARDS_E1"] = ["F0411", "F4201", "F4301", "F0911", "F0101"],
        ["INFOR_LN"] = ["tfacp100", "tdpur400", "tdsls400", "tfgld100"],
    };

    // System naming pattern indicators
    private static readonly Dictionary<string, string[]> SystemNamingPatterns = new()
    {
        ["DYNAMICS_AX"] = ["Vend", "Cust", "Purch", "Sales", "Jour", "Trans"],
        ["SAP_ECC"] = ["^[A-Z]{4}$", "^BS[A-Z]{2}$", "^LF[A-Z0-9]{2}$"],
        ["ORACLE_EBS"] = ["^AP_", "^AR_", "^PO_", "^OE_", "_ALL$"],
        ["NETSUITE"] = ["^[a-z]+$"], // Often lowercase
        ["JD_EDWARDS_E1"] = ["^F\\d{4,5}$"],
        ["INFOR_LN"] = ["^t[a-z]{4}\\d{3}$"],
    };

    /// <summary>
    /// Gets the path to the database file.
    /// </summary>
    public static string GetDatabasePath()
    {
        // First check relative to this assembly
        var assemblyDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        // Skips the assembly-relative candidate when no directory could be derived from the
        // assembly location.
        if (assemblyDir != null)
        {
            // First candidate: a Knowledge subfolder beside the executing assembly holding
            // erp_knowledge.db.
            var relativePath = Path.Combine(assemblyDir, "Knowledge", "erp_knowledge.db");
            if (File.Exists(relativePath))
            {
                return relativePath;
            }
        }

        // Try relative to current directory (for tests)
        var currentDirPath = Path.Combine(
            AppContext.BaseDirectory,
            "..", "..", "..", "..", "..",
            "Components", "valdetor.SemanticKernel.DataDesigner", "Knowledge", "erp_knowledge.db");

        // Second candidate climbs five directory levels above the base directory into a source
        // layout; the path still contains ".." segments at this point.
        if (File.Exists(currentDirPath))
        {
            // GetFullPath collapses the ".." segments, so callers receive a normalized absolute
            // path.
            return Path.GetFullPath(currentDirPath);
        }

        // Reached only when neither candidate file exists; the parameterless constructor lets this
        // exception propagate to its caller.
        throw new FileNotFoundException("ERP Knowledge database not found");
    }

    /// <summary>
    /// Resolves the file through GetDatabasePath, so construction fails with FileNotFoundException
    /// when the database cannot be located.
    /// </summary>
    public ErpKnowledgeRepository()
    {
        var dbPath = GetDatabasePath();
        // Only use Mode=ReadOnly (not immutable=1) to allow WAL file reading and WITHOUT ROWID tables
        _connection = new SqliteConnection($"Data Source={dbPath};Mode=ReadOnly");
        // The connection is opened eagerly and stays open until Dispose, so every query method can
        // assume an open connection.
        _connection.Open();
    }

    /// <summary>
    /// Uses the caller's path without an existence check; read-only mode does not create a file, so
    /// a missing file fails at Open.
    /// </summary>
    public ErpKnowledgeRepository(string databasePath)
    {
        _connection = new SqliteConnection($"Data Source={databasePath};Mode=ReadOnly");
        _connection.Open();
    }

    /// <summary>
    /// Finds a system by name or alias.
    /// </summary>
    public SystemInfo? FindSystem(string nameOrAlias)
    {
        // Null, empty or whitespace-only input returns null without touching the database.
        if (string.IsNullOrWhiteSpace(nameOrAlias))
            return null;

        // Normalize input: lowercase, remove spaces, underscores, hyphens for comparison
        var normalized = NormalizeForComparison(nameOrAlias);

        // Try exact match on system_id, display_name, or alias
        using var cmd = _connection.CreateCommand();
        // Six alternative conditions are tried in one query: exact ID, display-name substring,
        // exact alias, and the same three after lowercasing and removing underscores, hyphens and
        // spaces. The LEFT JOIN keeps systems that have no alias rows. LIMIT 1 without ORDER BY
        // returns whichever matching row SQLite yields first. Example: "Dynamics-AX" normalizes to
        // "dynamicsax", which equals "DYNAMICS_AX" after the REPLACE chain.
        cmd.CommandText = @"
            SELECT s.system_id, s.display_name, s.vendor, s.category_id,
                   s.market_segment, s.database_platforms, s.naming_conventions,
                   s.research_status
            FROM system s
            LEFT JOIN system_alias sa ON sa.system_id = s.system_id
            WHERE s.system_id = @name COLLATE NOCASE
               OR s.display_name LIKE @pattern COLLATE NOCASE
               OR sa.alias = @name COLLATE NOCASE
               OR REPLACE(REPLACE(REPLACE(LOWER(s.system_id), '_', ''), '-', ''), ' ', '') = @normalized
               OR REPLACE(REPLACE(REPLACE(LOWER(s.display_name), '_', ''), '-', ''), ' ', '') LIKE '%' || @normalized || '%'
               OR REPLACE(REPLACE(REPLACE(LOWER(sa.alias), '_', ''), '-', ''), ' ', '') = @normalized
            LIMIT 1";
        // The raw input serves the exact ID and alias comparisons; the other two parameters carry
        // the wildcard and normalized forms.
        cmd.Parameters.AddWithValue("@name", nameOrAlias);
        cmd.Parameters.AddWithValue("@pattern", $"%{nameOrAlias}%");
        // The normalized value is matched against the display name as a substring, but against the
        // system ID and alias only as a whole string.
        cmd.Parameters.AddWithValue("@normalized", normalized);

        using var reader = cmd.ExecuteReader();
        // No matching row returns null rather than throwing.
        if (!reader.Read())
            return null;

        // system_id, display_name and category_id are read without null checks; a NULL
        // research_status becomes "not_started".
        return new SystemInfo
        {
            SystemId = reader.GetString(0),
            DisplayName = reader.GetString(1),
            Vendor = reader.IsDBNull(2) ? null : reader.GetString(2),
            CategoryId = reader.GetString(3),
            MarketSegment = reader.IsDBNull(4) ? null : reader.GetString(4),
            DatabasePlatforms = reader.IsDBNull(5) ? null : reader.GetString(5),
            NamingConventions = reader.IsDBNull(6) ? null : reader.GetString(6),
            ResearchStatus = reader.IsDBNull(7) ? "not_started" : reader.GetString(7),
        };
    }

    /// <summary>
    /// Normalizes a string for comparison by removing common separators.
    /// </summary>
    private static string NormalizeForComparison(string input)
    {
        // Must strip exactly the same characters as the SQL REPLACE chain in FindSystem, or the
        // two sides stop comparing equal. Example: "SAP ECC" becomes "sapecc".
        return input.ToLowerInvariant()
            .Replace(" ", "")
            .Replace("_", "")
            .Replace("-", "");
    }

    /// <summary>
    /// Gets all supported systems.
    /// </summary>
    public List<SystemInfo> GetAllSystems()
    {
        var systems = new List<SystemInfo>();

        using var cmd = _connection.CreateCommand();
        // naming_conventions is not selected here, so NamingConventions keeps its default on the
        // returned objects, and the column indices differ from FindSystem's.
        cmd.CommandText = @"
            SELECT system_id, display_name, vendor, category_id,
                   market_segment, database_platforms, research_status
            FROM system
            ORDER BY display_name";

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            systems.Add(new SystemInfo
            {
                SystemId = reader.GetString(0),
                DisplayName = reader.GetString(1),
                Vendor = reader.IsDBNull(2) ? null : reader.GetString(2),
                CategoryId = reader.GetString(3),
                MarketSegment = reader.IsDBNull(4) ? null : reader.GetString(4),
                DatabasePlatforms = reader.IsDBNull(5) ? null : reader.GetString(5),
                ResearchStatus = reader.IsDBNull(6) ? "not_started" : reader.GetString(6),
            });
        }

        return systems;
    }

    /// <summary>
    /// Gets tables for a specific system and process.
    /// </summary>
    public List<TableInfo> GetTablesForProcess(string systemId, string processId)
    {
        var tables = new List<TableInfo>();

        using var cmd = _connection.CreateCommand();
        // The system_process join on both system and process returns a table only when the system
        // has a row for that process; that row also supplies the module. Results are sorted by
        // importance rank (core, secondary, reference, then anything else) and then by name.
        cmd.CommandText = @"
            SELECT st.table_name, st.description, st.importance, sp.module, st.notes, st.version_specific
            FROM system_table st
            JOIN table_process tp ON tp.table_id = st.table_id
            JOIN system_process sp ON sp.system_id = st.system_id
                                   AND sp.process_id = tp.process_id
            WHERE st.system_id = @systemId
              AND tp.process_id = @processId
            ORDER BY
                CASE st.importance
                    WHEN 'core' THEN 1
                    WHEN 'secondary' THEN 2
                    WHEN 'reference' THEN 3
                    ELSE 4
                END,
                st.table_name";
        cmd.Parameters.AddWithValue("@systemId", systemId);
        // The process ID is only upper-cased, so "ap" matches "AP" but an alias such as "vendor"
        // is not resolved here; FindProcess handles alias resolution.
        cmd.Parameters.AddWithValue("@processId", processId.ToUpperInvariant());

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            tables.Add(new TableInfo
            {
                TableName = reader.GetString(0),
                Description = reader.IsDBNull(1) ? null : reader.GetString(1),
                Importance = reader.IsDBNull(2) ? "secondary" : reader.GetString(2),
                Module = reader.IsDBNull(3) ? null : reader.GetString(3),
                Notes = reader.IsDBNull(4) ? null : reader.GetString(4),
                VersionSpecific = reader.IsDBNull(5) ? null : reader.GetString(5),
            });
        }

        return tables;
    }

    /// <summary>
    /// Gets all tables for a system (regardless of process).
    /// </summary>
    public List<TableInfo> GetAllTablesForSystem(string systemId)
    {
        var tables = new List<TableInfo>();

        using var cmd = _connection.CreateCommand();
        // Reads system_table alone with no process join, so Module stays unset; DISTINCT applies
        // to all five selected columns.
        cmd.CommandText = @"
            SELECT DISTINCT st.table_name, st.description, st.importance, st.notes, st.version_specific
            FROM system_table st
            WHERE st.system_id = @systemId
            ORDER BY st.table_name";
        cmd.Parameters.AddWithValue("@systemId", systemId);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            tables.Add(new TableInfo
            {
                TableName = reader.GetString(0),
                Description = reader.IsDBNull(1) ? null : reader.GetString(1),
                Importance = reader.IsDBNull(2) ? "secondary" : reader.GetString(2),
                Notes = reader.IsDBNull(3) ? null : reader.GetString(3),
                VersionSpecific = reader.IsDBNull(4) ? null : reader.GetString(4),
            });
        }

        return tables;
    }

    /// <summary>
    /// Searches for tables matching a query using full-text search.
    /// </summary>
    public List<(string SystemId, TableInfo Table)> SearchTables(string query, int maxResults = 50)
    {
        var results = new List<(string SystemId, TableInfo Table)>();

        using var cmd = _connection.CreateCommand();
        // MATCH runs a full-text query against system_table_fts, whose rowid is joined to
        // table_id; ORDER BY rank sorts by full-text relevance. The query text is handed to MATCH
        // unchanged, so full-text operators in it take effect and malformed syntax raises a
        // SqliteException.
        cmd.CommandText = @"
            SELECT st.system_id, st.table_name, st.description, st.importance
            FROM system_table st
            JOIN system_table_fts fts ON fts.rowid = st.table_id
            WHERE system_table_fts MATCH @query
            ORDER BY rank
            LIMIT @maxResults";
        cmd.Parameters.AddWithValue("@query", query);
        // Bound as the LIMIT value, 50 rows by default; only the name, description and importance
        // are filled on each TableInfo.
        cmd.Parameters.AddWithValue("@maxResults", maxResults);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            results.Add((
                reader.GetString(0),
                new TableInfo
                {
                    TableName = reader.GetString(1),
                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                    Importance = reader.IsDBNull(3) ? "secondary" : reader.GetString(3),
                }));
        }

        return results;
    }

    /// <summary>
    /// Gets all processes for a system.
    /// </summary>
    public List<ProcessInfo> GetProcessesForSystem(string systemId)
    {
        var processes = new List<ProcessInfo>();

        using var cmd = _connection.CreateCommand();
        // Only processes flagged is_available = 1 for the system are returned, ordered by process
        // ID; the module comes from the system_process link.
        cmd.CommandText = @"
            SELECT p.process_id, p.name, p.description, sp.module
            FROM process p
            JOIN system_process sp ON sp.process_id = p.process_id
            WHERE sp.system_id = @systemId AND sp.is_available = 1
            ORDER BY p.process_id";
        cmd.Parameters.AddWithValue("@systemId", systemId);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            processes.Add(new ProcessInfo
            {
                ProcessId = reader.GetString(0),
                Name = reader.GetString(1),
                Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                Module = reader.IsDBNull(3) ? null : reader.GetString(3),
            });
        }

        return processes;
    }

    /// <summary>
    /// Gets columns for a specific table.
    /// </summary>
    public List<string> GetTableColumns(string systemId, string tableName)
    {
        var columns = new List<string>();

        using var cmd = _connection.CreateCommand();
        // Key columns sort first (is_key DESC), then the rest alphabetically; an unknown system or
        // table yields an empty list.
        cmd.CommandText = @"
            SELECT tc.column_name
            FROM table_column tc
            JOIN system_table st ON st.table_id = tc.table_id
            WHERE st.system_id = @systemId AND st.table_name = @tableName
            ORDER BY tc.is_key DESC, tc.column_name";
        cmd.Parameters.AddWithValue("@systemId", systemId);
        cmd.Parameters.AddWithValue("@tableName", tableName);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            columns.Add(reader.GetString(0));
        }

        return columns;
    }

    /// <summary>
    /// Gets related tables for a given table via foreign key relationships.
    /// </summary>
    public List<string> GetRelatedTables(string systemId, string tableName)
    {
        var related = new List<string>();

        using var cmd = _connection.CreateCommand();
        // Follows only outgoing relationships, from the given table to others; DISTINCT removes
        // duplicates when several keys point at the same target.
        cmd.CommandText = @"
            SELECT DISTINCT tr.to_table_name
            FROM table_relationship tr
            JOIN system_table st ON st.table_id = tr.from_table_id
            WHERE st.system_id = @systemId AND st.table_name = @tableName
            ORDER BY tr.to_table_name";
        cmd.Parameters.AddWithValue("@systemId", systemId);
        cmd.Parameters.AddWithValue("@tableName", tableName);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            related.Add(reader.GetString(0));
        }

        return related;
    }

    /// <summary>
    /// Gets systems by category.
    /// </summary>
    public List<SystemInfo> GetSystemsByCategory(string categoryId)
    {
        var systems = new List<SystemInfo>();

        using var cmd = _connection.CreateCommand();
        // Exact match on category_id, ordered by display name; NamingConventions is not selected.
        cmd.CommandText = @"
            SELECT system_id, display_name, vendor, category_id,
                   market_segment, database_platforms, research_status
            FROM system
            WHERE category_id = @categoryId
            ORDER BY display_name";
        cmd.Parameters.AddWithValue("@categoryId", categoryId);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            systems.Add(new SystemInfo
            {
                SystemId = reader.GetString(0),
                DisplayName = reader.GetString(1),
                Vendor = reader.IsDBNull(2) ? null : reader.GetString(2),
                CategoryId = reader.GetString(3),
                MarketSegment = reader.IsDBNull(4) ? null : reader.GetString(4),
                DatabasePlatforms = reader.IsDBNull(5) ? null : reader.GetString(5),
                ResearchStatus = reader.IsDBNull(6) ? "not_started" : reader.GetString(6),
            });
        }

        return systems;
    }

    /// <summary>
    /// Gets all categories.
    /// </summary>
    public List<(string Id, string Name)> GetCategories()
    {
        var categories = new List<(string Id, string Name)>();

        using var cmd = _connection.CreateCommand();
        // Categories sort by sort_order first, with name breaking ties.
        cmd.CommandText = @"
            SELECT category_id, name
            FROM category
            ORDER BY sort_order, name";

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            categories.Add((reader.GetString(0), reader.GetString(1)));
        }

        return categories;
    }

    /// <summary>
    /// Gets all standard processes.
    /// </summary>
    public List<ProcessInfo> GetAllProcesses()
    {
        var processes = new List<ProcessInfo>();

        using var cmd = _connection.CreateCommand();
        // Ordered by category, then ID; Module is not selected and stays unset.
        cmd.CommandText = @"
            SELECT process_id, name, description
            FROM process
            ORDER BY category_id, process_id";

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            processes.Add(new ProcessInfo
            {
                ProcessId = reader.GetString(0),
                Name = reader.GetString(1),
                Description = reader.IsDBNull(2) ? null : reader.GetString(2),
            });
        }

        return processes;
    }

    /// <summary>
    /// Gets research status summary.
    /// </summary>
    public Dictionary<string, int> GetResearchStatusSummary()
    {
        var summary = new Dictionary<string, int>();

        using var cmd = _connection.CreateCommand();
        // COALESCE folds NULL statuses into "not_started" before grouping. Example: three NULL
        // rows and two "not_started" rows yield a single entry of 5.
        cmd.CommandText = @"
            SELECT COALESCE(research_status, 'not_started') AS status, COUNT(*)
            FROM system
            GROUP BY status
            ORDER BY status";

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            // GROUP BY makes each status unique, so the indexer never overwrites an earlier count.
            summary[reader.GetString(0)] = reader.GetInt32(1);
        }

        return summary;
    }

    /// <summary>
    /// Gets systems with completed research.
    /// </summary>
    public List<SystemInfo> GetResearchedSystems()
    {
        var systems = new List<SystemInfo>();

        using var cmd = _connection.CreateCommand();
        // "in_progress" counts as researched alongside "complete" and "verified"; the IN filter
        // excludes NULL, so research_status at index 7 is read without a null check.
        cmd.CommandText = @"
            SELECT system_id, display_name, vendor, category_id,
                   market_segment, database_platforms, naming_conventions, research_status
            FROM system
            WHERE research_status IN ('complete', 'in_progress', 'verified')
            ORDER BY display_name";

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            systems.Add(new SystemInfo
            {
                SystemId = reader.GetString(0),
                DisplayName = reader.GetString(1),
                Vendor = reader.IsDBNull(2) ? null : reader.GetString(2),
                CategoryId = reader.GetString(3),
                MarketSegment = reader.IsDBNull(4) ? null : reader.GetString(4),
                DatabasePlatforms = reader.IsDBNull(5) ? null : reader.GetString(5),
                NamingConventions = reader.IsDBNull(6) ? null : reader.GetString(6),
                ResearchStatus = reader.GetString(7),
            });
        }

        return systems;
    }

    /// <summary>
    /// Finds a process by process ID or name.
    /// </summary>
    public ProcessInfo? FindProcess(string processNameOrId)
    {
        // Blank input returns null before normalization or any query.
        if (string.IsNullOrWhiteSpace(processNameOrId))
            return null;

        // Maps aliases to process IDs. Example: "Vendor Bills" resolves to "AP" through the
        // case-insensitive alias table.
        var normalized = NormalizeProcessInput(processNameOrId);

        using var cmd = _connection.CreateCommand();
        // The ID comparison uses the normalized value, while the name comparison is a substring
        // match on the original text; LIMIT 1 without ORDER BY takes the first match.
        cmd.CommandText = @"
            SELECT process_id, name, description
            FROM process
            WHERE process_id = @id COLLATE NOCASE
               OR name LIKE @pattern COLLATE NOCASE
            LIMIT 1";
        cmd.Parameters.AddWithValue("@id", normalized);
        // Uses the untrimmed original input, not the alias-resolved value.
        cmd.Parameters.AddWithValue("@pattern", $"%{processNameOrId}%");

        using var reader = cmd.ExecuteReader();
        if (!reader.Read())
            return null;

        return new ProcessInfo
        {
            ProcessId = reader.GetString(0),
            Name = reader.GetString(1),
            Description = reader.IsDBNull(2) ? null : reader.GetString(2),
        };
    }

    /// <summary>
    /// Normalizes process input to a standard process ID.
    /// </summary>
    private static string NormalizeProcessInput(string input)
    {
        // Trims and upper-cases the input; the alias dictionary ignores case, so the upper-cased
        // key still finds lower-case entries. Input that matches no alias falls through and is
        // returned upper-cased. Example: "Treasury" becomes "TREASURY".
        var lower = input.Trim().ToUpperInvariant();

        // Direct match with process ID
        if (ProcessAliases.TryGetValue(lower, out var processId))
        {
            // Alias hit: returns the short process ID, such as "P2P" for "procurement".
            return processId;
        }

        // Try case-insensitive alias match
        foreach (var alias in ProcessAliases)
        {
            if (string.Equals(alias.Key, input, StringComparison.OrdinalIgnoreCase))
            {
                return alias.Value;
            }
        }

        // Return as-is (might be a direct process ID like "AP", "AR")
        return lower;
    }

    /// <summary>
    /// Gets indicator tables for a system (for fingerprinting).
    /// </summary>
    public string[] GetSystemIndicators(string systemId)
    {
        // First try from database
        var indicators = new List<string>();

        using var cmd = _connection.CreateCommand();
        // Takes up to 10 core tables for the system, alphabetically, as its fingerprint.
        cmd.CommandText = @"
            SELECT DISTINCT st.table_name
            FROM system_table st
            WHERE st.system_id = @systemId
              AND st.importance = 'core'
            ORDER BY st.table_name
            LIMIT 10";
        cmd.Parameters.AddWithValue("@systemId", systemId);

        using var reader = cmd.ExecuteReader();

        while (reader.Read())
        {
            indicators.Add(reader.GetString(0));
        }

        // If database has no tables, use hardcoded indicators
        if (indicators.Count == 0 && SystemIndicatorTables.TryGetValue(systemId, out var hardcoded))
        {
            // The static fallback applies only when the database returned no rows and the ID is an
            // exact, case-sensitive key. The array returned is the shared static instance, so
            // writes to it would be visible to later calls.
            return hardcoded;
        }

        // Otherwise returns the database rows, which may be an empty array.
        return indicators.ToArray();
    }

    /// <summary>
    /// Gets naming pattern indicators for a system.
    /// </summary>
    public string[] GetNamingPatterns(string systemId)
    {
        var system = FindSystem(systemId);

        // Exact, case-sensitive lookup on the system ID. The entries mix plain name fragments and
        // anchored regular expressions.
        if (SystemNamingPatterns.TryGetValue(systemId, out var patterns))
        {
            return patterns;
        }

        // Systems without static patterns get an empty array rather than null.
        return Array.Empty<string>();
    }

    /// <summary>
    /// Gets naming convention description for a system.
    /// </summary>
    public string GetNamingConventionDescription(string systemId)
    {
        // Goes through FindSystem's loose matching, so the database text is found even when
        // systemId is an alias or a differently written name.
        var system = FindSystem(systemId);

        // A stored, non-empty description takes precedence over the fixed texts below.
        if (!string.IsNullOrEmpty(system?.NamingConventions))
        {
            return system.NamingConventions;
        }

        // Fallback keyed on the raw systemId with exact, case-sensitive matching. Example:
        // "SAP_ECC" with no stored text returns the four-character-code description.
        return systemId switch
        {
            "DYNAMICS_AX" => "Vend- prefix for vendor/AP, Cust- prefix for customer/AR, -Jour suffix for journals, -Trans for transactions",
            "SAP_ECC" => "4-character codes, B- prefix for accounting, LF- for vendors, KN- for customers, VB- for sales, EK- for purchasing",
            "ORACLE_EBS" => "Module prefix (AP_, AR_, PO_, OE_), _ALL suffix for multi-org tables",
            "NETSUITE" => "Single 'transaction' table with type column filter, record types use CamelCase",
            "JD_EDWARDS_E1" => "F followed by 4-5 digit module codes (F0411=AP invoices, F4201=sales orders)",
            "INFOR_LN" => "Module prefix codes (tfacp=AP, tdpur=purchasing, tdsls=sales)",
            _ => "Unknown naming convention"
        };
    }

    /// <summary>
    /// Gets core table names for a system and process.
    /// </summary>
    public string[] GetTableNames(string systemId, string processId)
    {
        // Keeps GetTablesForProcess's ordering, so core tables come first.
        return GetTablesForProcess(systemId, processId)
            .Select(t => t.TableName)
            .ToArray();
    }

    /// <summary>
    /// Gets the count of tables for a system and process.
    /// </summary>
    public int GetTableCount(string systemId, string processId)
    {
        using var cmd = _connection.CreateCommand();
        // Unlike GetTablesForProcess, there is no system_process join, so this count can differ
        // from the number of names GetTableNames returns.
        cmd.CommandText = @"
            SELECT COUNT(*)
            FROM system_table st
            JOIN table_process tp ON tp.table_id = st.table_id
            WHERE st.system_id = @systemId
              AND tp.process_id = @processId";
        cmd.Parameters.AddWithValue("@systemId", systemId);
        cmd.Parameters.AddWithValue("@processId", processId.ToUpperInvariant());

        var result = cmd.ExecuteScalar();
        // COUNT(*) comes back from SQLite as a 64-bit integer, and Convert.ToInt32 narrows it; the
        // null check returns 0 if no scalar comes back.
        return result != null ? Convert.ToInt32(result) : 0;
    }

    public void Dispose()
    {
        // Releases the connection; SuppressFinalize is called even though the class declares no
        // finalizer.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls harmless.
        if (!_disposed)
        {
            if (disposing)
            {
                // Closes and releases the SQLite connection shared by all query methods; queries
                // run after this point fail.
                _connection?.Dispose();
            }
            _disposed = true;
        }
    }
}
