/*
 * Wraps several ADO.NET database providers behind one abstract base so callers can query, inspect
 * schemas and prepare text for an LLM copilot without knowing the provider. Each subclass supplies
 * provider-specific factories for connections, commands and adapters, a row-limited
 * ExecuteToDataTable, instruction text and optionally a foreign-key summary. The base keeps a
 * single Connection property that OpenConnection replaces on every call; most operations open it,
 * do their work and close it in a finally block, while ExecuteReader hands closing to the returned
 * reader. CreateCopilotSchemaMessages joins instructions, per-table column lists and join
 * information into one message array. CreateCopilotBaseknowledge, for connectors implementing
 * ITransformConnectorCopilot, writes one JSON file per table into a working directory and then
 * merges every JSON file there into a single array file.
 */
using System.Data.Odbc;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using AdoNetCore.AseClient;
using IBM.Data.Db2;
using valdetor.Engine.Helpers;
using System.Data.SQLite;

namespace valdetor.Engine.Transform.Connectors;

/// <summary>
/// SQLite binding of the base; the casts in its factory methods expect objects produced by this
/// same connector.
/// </summary>
public class ValdetorSQLiteConnector : ValdetorTransformConnectorBase
{
	public const string ConstantName = "SQLITE";

	protected override string ConnectorName =>
		ConstantName;

	public ValdetorSQLiteConnector(string connectionString) : base(connectionString) { }

	protected override System.Data.Common.DbConnection CreateConnection()
	{

		return new SQLiteConnection(ConnectionString);
	}

	protected override System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection)
	{
		return new SQLiteCommand(query, (SQLiteConnection)connection);
	}

	protected override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command)
	{
		return new SQLiteDataAdapter((SQLiteCommand)command);
	}

	/// <summary>
	/// Opening inside the try means a failed open still reaches CloseConnection, which tolerates a
	/// null or already closed Connection.
	/// </summary>
	public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
	{
		var table = new System.Data.DataTable();
		try
		{
			OpenConnection();
			using (var cmd = new SQLiteCommand(query, Connection as SQLiteConnection))
			using (var adapter = new System.Data.SQLite.SQLiteDataAdapter((SQLiteCommand)cmd))
			{
				// Fill starts at record 0 and loads at most maxRows rows; a maxRows of 0 means no
				// limit for DbDataAdapter.Fill, so every row is returned.
				adapter.Fill(0, maxRows, table);
			}
		}
		finally
		{
			CloseConnection();
		}
		return table;
	}

	/// <summary>
	/// The verbatim string, including its leading and trailing blank lines, becomes the first
	/// element of CreateCopilotSchemaMessages.
	/// </summary>
	public override string GetLlmInstructions()
	{
		return @"
Write SQLite Queries


";
	}

	
	/// <summary>
	/// Returning null makes CreateCopilotSchemaMessages add no join message for SQLite.
	/// </summary>
	protected override string? CreateCopilotJoinInformation()
	{
		return null;
	}
}

public class ValdetorSybaseAseConnector : ValdetorTransformConnectorBase
{
	public const string ConstantName = "SYBASEASE";

	protected override string ConnectorName =>
		ConstantName;

	public ValdetorSybaseAseConnector(string connectionString) : base(connectionString) { }

	protected override System.Data.Common.DbConnection CreateConnection()
	{

		return new AseConnection(ConnectionString);
	}

	protected override System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection)
	{
		return new AseCommand(query, (AseConnection)connection);
	}

	protected override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command)
	{
		return new AseDataAdapter((AseCommand)command);
	}

	/// <summary>
	/// Open is called before the try here, so an exception thrown while opening propagates without
	/// reaching CloseConnection.
	/// </summary>
	public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
	{
		var table = new System.Data.DataTable();
		OpenConnection();
		try
		{
			using (var cmd = new AseCommand(query, Connection as AseConnection))
			using (var adapter = new AseDataAdapter(cmd))
			{
				adapter.Fill(0, maxRows, table);
			}
		}
		finally
		{
			CloseConnection();
		}
		return table;
	}

	public override string GetLlmInstructions()
	{
		return @"
Write Sybase ASE Queries
";
	}

	
	/// <summary>
	/// Reads foreign keys from information_schema and renders them as comma-separated text: one
	/// header line of column names, then one line per row. For example, one key yields
	/// "ForeignKey,ParentTable,...\nFK_Orders,Orders,...\n". Failures are returned as text, not
	/// thrown, and an empty result gives null.
	/// </summary>
	protected override string? CreateCopilotJoinInformation()
	{
		var joinQuery = @"SELECT 
    fk.constraint_name AS ForeignKey,
    pk.table_name AS ParentTable,
    pk.column_name AS ParentColumnName,
    fk.referenced_table_name AS ReferencedTable,
    fk.referenced_column_name AS ReferencedColumnName
FROM 
    information_schema.referential_constraints AS fk
JOIN 
    information_schema.key_column_usage AS pk
    ON fk.constraint_name = pk.constraint_name
ORDER BY
    ParentTable, ForeignKey;";

		var sb = new StringBuilder();

		try
		{
			// ExecuteReader uses CommandBehavior.CloseConnection, so disposing the reader here
			// also closes the connection.
			using (var relationships = ExecuteReader(joinQuery))
			{

				bool headerWritten = false;
				while (relationships.Read())
				{
					// The header is written only when a first row arrives, so a query with no rows
					// leaves the builder empty.
					if (headerWritten == false)
					{
						for (int i = 0; i < relationships.FieldCount; i++)
						{
							// Each field is followed by a comma except the last, which is followed
							// by a newline.
							sb.Append(relationships.GetName(i) + ((i < relationships.FieldCount - 1) ? "," : "\n"));
						}

						headerWritten = true;
					}

					for (int i = 0; i < relationships.FieldCount; i++)
					{
						sb.Append(relationships.GetValue(i).ToString() + ((i < relationships.FieldCount - 1) ? "," : "\n"));
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The message is non-blank, so CreateCopilotSchemaMessages still adds it and the
			// copilot learns the keys are missing.
			return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
		}

		if (sb.Length == 0)
			return null;

		// Wraps the CSV block with a heading line and a blank line before returning it.
		var final = new StringBuilder();
		final.AppendLine("These are the foreign relationships in the database:");
		final.AppendLine();

		final.AppendLine(sb.ToString());

		return final.ToString();
	}

}

public class ValdetorTeradataConnector : ValdetorTransformConnectorBase
{
	public const string ConstantName = "TERADATA";

	protected override string ConnectorName =>
		ConstantName;

	public ValdetorTeradataConnector(string connectionString) : base(connectionString) { }

	protected override System.Data.Common.DbConnection CreateConnection()
	{

		return new Teradata.Client.Provider.TdConnection(ConnectionString);
	}

	protected override System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection)
	{
		return new Teradata.Client.Provider.TdCommand(query, (Teradata.Client.Provider.TdConnection)connection);
	}

	protected override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command)
	{
		return new Teradata.Client.Provider.TdDataAdapter((Teradata.Client.Provider.TdCommand)command);
	}

	public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
	{
		var table = new System.Data.DataTable();
		OpenConnection();
		try
		{
			using (var cmd = new Teradata.Client.Provider.TdCommand(query, Connection as Teradata.Client.Provider.TdConnection))
			using (var adapter = new Teradata.Client.Provider.TdDataAdapter(cmd))
			{
				adapter.Fill(0, maxRows, table);
			}
		}
		finally
		{
			CloseConnection();
		}
		return table;
	}

	public override string GetLlmInstructions()
	{
		return @"
Write Teradata SQL Queries
";
	}

	/// <summary>
	/// Same CSV rendering as the Sybase version, but read from Teradata's DBC.All_RI_ChildrenV view
	/// with database, table and reference columns.
	/// </summary>
	protected override string? CreateCopilotJoinInformation()
	{
		var joinQuery = @"SELECT 
    DatabaseName AS DatabaseName,
    TableName AS TableName,
    ColumnName AS ColumnName,
    ForeignKeyName AS ForeignKeyName,
    ReferenceTableName AS ReferenceTableName,
    ReferenceColumnName AS ReferenceColumnName
FROM 
    DBC.All_RI_ChildrenV
ORDER BY
    TableName, ForeignKeyName;";

		var sb = new StringBuilder();

		try
		{
			using (var relationships = ExecuteReader(joinQuery))
			{

				bool headerWritten = false;
				while (relationships.Read())
				{
					if (headerWritten == false)
					{
						for (int i = 0; i < relationships.FieldCount; i++)
						{
							sb.Append(relationships.GetName(i) + ((i < relationships.FieldCount - 1) ? "," : "\n"));
						}

						headerWritten = true;
					}

					for (int i = 0; i < relationships.FieldCount; i++)
					{
						sb.Append(relationships.GetValue(i).ToString() + ((i < relationships.FieldCount - 1) ? "," : "\n"));
					}
				}
			}
		}
		catch (Exception ex)
		{
			return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
		}

		if (sb.Length == 0)
			return null;

		var final = new StringBuilder();
		final.AppendLine("These are the foreign relationships in the database:");
		final.AppendLine();

		final.AppendLine(sb.ToString());

		return final.ToString();
	}

}

/// <summary>
/// Shared base for all connectors; subclasses provide the provider objects, and the base drives
/// connection lifetime, schema reads and copilot text.
/// </summary>
public abstract class ValdetorTransformConnectorBase : IDisposable
{
	/// <summary>
	/// Guards Dispose so a second call does nothing.
	/// </summary>
	private bool disposed = false;

	protected abstract string ConnectorName { get; }

	protected abstract System.Data.Common.DbConnection CreateConnection();

	protected abstract System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection);

	protected abstract System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command);

	public string ConnectionString { get; }

	/// <summary>
	/// Overwritten by every OpenConnection call; Dispose disposes only the instance held at that
	/// moment.
	/// </summary>
	public System.Data.Common.DbConnection Connection { get; private set; }

	/// <summary>
	/// Seconds, as for DbCommand.CommandTimeout; the default 600 is ten minutes, and the shown code
	/// applies it only in ExecuteReader and ExecuteReaderAsync.
	/// </summary>
	public int CommandTimeout { get; set; }


	protected ValdetorTransformConnectorBase(string connectionString)
	{
		ConnectionString = connectionString;
		CommandTimeout = 600;
	}

	/// <summary>
	/// Always creates a new provider connection instead of reusing the current one, then opens it.
	/// </summary>
	public virtual void OpenConnection()
	{
		Connection = CreateConnection();
		Connection.Open();
	}

	public virtual void CloseConnection()
	{
		// Closes only when a connection exists and is not already closed; the object is kept so
		// IsOpen can still read its state.
		if (Connection != null && Connection.State != System.Data.ConnectionState.Closed)
		{
			Connection.Close();
		}
	}

	public void CloseIfNeeded()
	{
		if (IsOpen())
			CloseConnection();
	}

	public virtual bool IsOpen()
	{
		if (Connection == null)
			return false;
		return Connection.State == System.Data.ConnectionState.Open;
	}

	/// <summary>
	/// The caller owns the returned reader and must dispose it; because of CloseConnection
	/// behavior, that disposal closes the connection.
	/// </summary>
	public virtual System.Data.IDataReader ExecuteReader(string query)
	{
		OpenConnection();
		try
		{
			ArgumentNullException.ThrowIfNull(Connection, "Connection");

			var command = CreateCommand(query, Connection);
			command.CommandTimeout = CommandTimeout;
			var reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
			return reader;
		}
		catch
		{
			// If creating or executing the command throws, no reader exists to close the
			// connection, so it is closed here before rethrowing.
			CloseConnection();
			throw;
		}
	}

	/// <summary>
	/// Same contract as ExecuteReader, with the connection left for the returned reader to close.
	/// </summary>
	public virtual async Task<System.Data.IDataReader> ExecuteReaderAsync(string query)
	{
		OpenConnection();
		ArgumentNullException.ThrowIfNull(Connection, "Connection");

		var command = CreateCommand(query, Connection);
		command.CommandTimeout = CommandTimeout;

		var reader = await command.ExecuteReaderAsync(System.Data.CommandBehavior.CloseConnection);
		return reader;
	}

	public abstract System.Data.DataTable ExecuteToDataTable(string query, int maxRows);

	public virtual System.Data.DataTable GetSchemaTableForQuery(string query)
	{
		ArgumentNullException.ThrowIfNull(query, "query");

		System.Data.DataTable table = null!;
		OpenConnection();
		try
		{
			ArgumentNullException.ThrowIfNull(Connection, "Connection");
			// KeyInfo asks the provider for key and column metadata; GetSchemaTable returns one
			// row per result column.
			using (var reader = CreateCommand(query, Connection).ExecuteReader(System.Data.CommandBehavior.KeyInfo))
				table = reader.GetSchemaTable()!;
		}
		finally
		{
			CloseConnection();
		}
		return table;
	}

	public abstract string GetLlmInstructions();

	/// <summary>
	/// Counts rows by wrapping the query as a subquery. For example " SELECT * FROM T; " is trimmed
	/// to "SELECT * FROM T", giving "SELECT COUNT(*) FROM (", that query, and ") AS CountQuery" on
	/// three lines.
	/// </summary>
	public virtual int GetRowCount(string query)
	{
		int count = 0;
		OpenConnection();
		try
		{
			var sanitizedQuery = query.Trim();
			// TrimEnd removes every trailing semicolon, so "SELECT 1;;" becomes "SELECT 1"; a
			// semicolon inside the subquery would break the wrapper.
			if (sanitizedQuery.EndsWith(";"))
				sanitizedQuery = sanitizedQuery.TrimEnd(';');

			var countQuery = new StringBuilder();
			countQuery.AppendLine("SELECT COUNT(*) FROM (");
			countQuery.AppendLine($"{sanitizedQuery}");
			countQuery.AppendLine(") AS CountQuery");

			ArgumentNullException.ThrowIfNull(Connection, "Connection");

			var command = CreateCommand(countQuery.ToString()!, Connection);
			// Convert.ToInt32 throws an OverflowException if the count exceeds Int32.MaxValue.
			count = Convert.ToInt32(command.ExecuteScalar());
		}
		finally
		{
			CloseConnection();
		}
		return count;
	}


	public virtual List<string> ListTableNames()
	{
		List<string> tables = new List<string>();
		OpenConnection();
		try
		{
			ArgumentNullException.ThrowIfNull(Connection, "Connection");
			// The "Tables" schema collection and its TABLE_NAME column come from the provider; a
			// missing column makes the indexer throw.
			System.Data.DataTable tablesTable = Connection.GetSchema("Tables");
			if (tablesTable != null)
			{
				foreach (System.Data.DataRow row in tablesTable.Rows)
				{
					tables.Add($"{row["TABLE_NAME"]}");
				}
			}
		}
		finally
		{
			CloseConnection();
		}
		return tables;
	}

	public virtual System.Data.DataTable GetTableData(string tableName, int maxRows)
	{
		// The name is bracket-quoted with each ']' doubled, so "a]b" becomes "[a]]b]"; a null name
		// concatenates as empty and gives "[]".
		var query = "SELECT * FROM [" + tableName?.Replace("]", "]]") + "]";

		return ExecuteToDataTable(query, maxRows);
	}

	/// <summary>
	/// Uses its own local connection, disposed on return, and leaves the shared Connection
	/// untouched.
	/// </summary>
	public virtual System.Data.DataTable GetTablesSchema()
	{
		using (var connection = CreateConnection())
		{
			connection.Open();
			return connection.GetSchema("Tables");
		}
	}

	public virtual System.Data.DataTable GetColumnsSchema(string tableName)
	{
		using (var connection = CreateConnection())
		{
			connection.Open();
			// Only the third restriction value is set to the table name; null entries leave the
			// other restrictions open.
			return connection.GetSchema("Columns", new string?[] { null, null, tableName, null });
		}
	}


	/// <summary>
	/// Produces a plain-text column list, for example "TableName: Orders", "ColumnName, DataType",
	/// then "Id, int". Errors are logged and returned as text so that one failing table does not
	/// stop the others.
	/// </summary>
	public virtual string CreateCopilotSchemaForTable(string tableName)
	{
		var sb = new StringBuilder();
		try
		{
			var schema = GetColumnsSchema(tableName);
			sb.AppendLine($"TableName: {tableName}");
			sb.AppendLine($"ColumnName, DataType");

			// Determine if the DataType column name is "DATA_TYPE" or "DATATYPE"
			var dataTypeColumnName = "";
			// When neither column exists, dataType stays empty and each line ends with ", ".
			if (schema.Columns.Contains("DATA_TYPE"))
				dataTypeColumnName = "DATA_TYPE";
			else if (schema.Columns.Contains("DATATYPE"))
				dataTypeColumnName = "DATATYPE";

			foreach (System.Data.DataRow row in schema.Rows)
			{

				string columnName = $"{row["COLUMN_NAME"]}";

				string dataType = "";
				if (!string.IsNullOrEmpty(dataTypeColumnName))
					dataType = $"{row[dataTypeColumnName]}";

				sb.AppendLine($"{columnName}, {dataType}");
			}

			return sb.ToString();
		}
		catch (Exception ex)
		{
			valdetor.SuperLogging.Log.Error($"Error retrieving schema for table {tableName}: {ex}");
			return "Error retrieving schema for table " + tableName;
		}
	}

	/// <summary>
	/// Builds the copilot message array: instructions first, then one schema text per table, then
	/// join information. A null table list skips the schemas but still adds join information.
	/// </summary>
	public virtual string?[] CreateCopilotSchemaMessages(IEnumerable<string> tableNames)
	{
		var result = new List<string?> { GetLlmInstructions() };

		if (tableNames != null)
		{
			// With more than 1000 names, for example 1001, only the instructions and this notice
			// are returned, and no schemas or join information are added.
			if (tableNames.Count() > 1000)
			{
				result.Add($"There are {tableNames.Count()} tables in the database. Currently the valdetor Data Designer Copilot can only handle 1000");
				return result.ToArray()!;
			}

			foreach (var tableName in tableNames)
			{
				result.Add(CreateCopilotSchemaForTable(tableName));
			}
		}

		var joinInfo = CreateCopilotJoinInformation();
		// A null or whitespace result from connectors without key support adds nothing.
		if (!string.IsNullOrWhiteSpace(joinInfo))
			result.Add(joinInfo);

		return result.ToArray()!;
	}

	protected virtual string? CreateCopilotJoinInformation()
	{
		return null;
	}


	/// <summary>
	/// Among the classes here, only ValdetorOracleOdbcConnector implements
	/// ITransformConnectorCopilot, so the others get a failure result immediately.
	/// </summary>
	public virtual CopilotRunResult CreateCopilotBaseknowledge(string workingDir, string[] tableNames, bool force)
	{
		if (this is not ITransformConnectorCopilot copilot)
			return new CopilotRunResult(false, "This connector does not support the new Copilot");
		if (string.IsNullOrEmpty(workingDir))
			return new CopilotRunResult(false, "Working directory cannot be null or empty");

		DirectoryInfo d = new DirectoryInfo(workingDir);
		List<string> existingInfoFiles = d.GetFiles("*.json").Select(p => p.Name).ToList()!;

		var result = new CopilotRunResult();

		// Call the real database in this case
		foreach (var table in tableNames)
		{
			var fileName = FileNameHelper.SanitizeFileName(table + ".json");

			if (existingInfoFiles.Contains(fileName))
				existingInfoFiles.Remove(fileName);

			var outputFilePath = Path.Combine(workingDir, fileName);
			// Existing files are kept unless force is set; a failed table marks the whole result
			// unsuccessful but the loop continues with the rest.
			if (File.Exists(outputFilePath) == true && force == false)
				result.AddLine("Table " + table + " info already exists");
			else
			{
				var runResult = copilot.CreateCopilotTableInfo(outputFilePath, table);
				result.AddLine(runResult.OutText);
				if (runResult.Success == false)
					result.Success = false;
			}
		}

		var valdetorCopilot = Path.Combine(workingDir, "_valdetorCopilot.json");
		// The merged file is deleted first so the *.json listing below does not include it in its
		// own contents.
		if (File.Exists(valdetorCopilot))
			File.Delete(valdetorCopilot);

		// Every JSON file in the directory is merged, including files for tables not named in this
		// call.
		var files = Directory.GetFiles(workingDir, "*.json");
		if (files.Length != 0)
		{

			using (StreamWriter sw = File.CreateText(valdetorCopilot))
			{
				sw.WriteLine("[");

				// Writes "[", then each file's text with "," and a newline between files, then
				// "]". Two files A and B become "[\n" + A + ",\n" + B + "]\n", which assumes each
				// file holds one JSON value.
				for (int i = 0; i < files.Length; i++)
				{
					sw.Write(File.ReadAllText(files[i]));
					if (i < files.Length - 1)
					{
						sw.WriteLine(",");
					}
				}
				sw.WriteLine("]");
			}
		}

		return result;
	}




	/// <summary>
	/// Managed objects are touched only when disposing is true; the finalizer passes false because
	/// Connection may already be finalized.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				// Free managed resources
				if (Connection != null)
				{
					Connection.Dispose();
					Connection = null!;
				}
			}

			disposed = true;
		}
	}

	public void Dispose()
	{
		Dispose(true);
	}

	// Destructor
	~ValdetorTransformConnectorBase()
	{
		// Reached only through finalization; it merely sets the disposed flag.
		Dispose(false);
	}
}

public class ValdetorVerticaConnector : ValdetorTransformConnectorBase
{
	public const string ConstantName = "VERTICA";

	protected override string ConnectorName =>
		ConstantName;

	public ValdetorVerticaConnector(string connectionString) : base(connectionString) { }

	protected override System.Data.Common.DbConnection CreateConnection()
	{

		return new Vertica.Data.VerticaClient.VerticaConnection(ConnectionString);
	}

	protected override System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection)
	{
		return new Vertica.Data.VerticaClient.VerticaCommand(query, (Vertica.Data.VerticaClient.VerticaConnection)connection);
	}

	protected override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command)
	{
		return new Vertica.Data.VerticaClient.VerticaDataAdapter((Vertica.Data.VerticaClient.VerticaCommand)command);
	}

	public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
	{
		var table = new System.Data.DataTable();
		OpenConnection();
		try
		{
			using (var cmd = new Vertica.Data.VerticaClient.VerticaCommand(query, Connection as Vertica.Data.VerticaClient.VerticaConnection))
			using (var adapter = new Vertica.Data.VerticaClient.VerticaDataAdapter(cmd))
			{
				adapter.Fill(0, maxRows, table);
			}
		}
		finally
		{
			CloseConnection();
		}
		return table;
	}

	public override string GetLlmInstructions()
	{
		return @"
Write Vertica SQL Queries
";
	}

	protected override string? CreateCopilotJoinInformation()
	{
		var joinQuery = @"SELECT 
    constraint_name AS ForeignKey,
    table_name AS ParentTable,
    column_name AS ParentColumnName,
    referenced_table_name AS ReferencedTable,
    referenced_column_name AS ReferencedColumnName
FROM 
    v_catalog.foreign_keys
ORDER BY
    ParentTable, ForeignKey;";

		var sb = new StringBuilder();

		try
		{
			using (var relationships = ExecuteReader(joinQuery))
			{

				bool headerWritten = false;
				while (relationships.Read())
				{
					if (headerWritten == false)
					{
						for (int i = 0; i < relationships.FieldCount; i++)
						{
							sb.Append(relationships.GetName(i).Trim() + ((i < relationships.FieldCount - 1) ? "," : "\n"));
						}

						headerWritten = true;
					}

					for (int i = 0; i < relationships.FieldCount; i++)
					{
						sb.Append($"{relationships.GetValue(i)}".Trim() + ((i < relationships.FieldCount - 1) ? "," : "\n"));
					}
				}
			}
		}
		catch (Exception ex)
		{
			return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
		}

		if (sb.Length == 0)
			return null;

		var final = new StringBuilder();
		final.AppendLine("These are the foreign relationships in the database:");
		final.AppendLine();

		final.AppendLine(sb.ToString());

		return final.ToString();
	}

}

/// <summary>
/// ODBC connector that also implements ITransformConnectorCopilot, so CreateCopilotBaseknowledge
/// can create per-table files through it.
/// </summary>
public class ValdetorOracleOdbcConnector : ValdetorTransformConnectorBase, ITransformConnectorCopilot
{
	public const string ConstantName = "ORACLE_ODBC";

	public ValdetorOracleOdbcConnector(string connectionString) : base(connectionString) { }

	protected override string ConnectorName =>
		ConstantName;
	protected override System.Data.Common.DbConnection CreateConnection()
	{
		return new OdbcConnection(ConnectionString);
	}

	protected override System.Data.Common.DbCommand CreateCommand(string query, System.Data.IDbConnection connection)
	{
		return new OdbcCommand(query, (OdbcConnection)connection);
	}

	protected override System.Data.Common.DbDataAdapter CreateDataAdapter(System.Data.IDbCommand command)
	{
		return new OdbcDataAdapter((OdbcCommand)command);
	}

	public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
	{
		var table = new System.Data.DataTable();
		try
		{
			OpenConnection();
			using (var cmd = new OdbcCommand(query, Connection as OdbcConnection))
			using (var adapter = new OdbcDataAdapter(cmd))
			{
				// The query text is echoed to the console before every fill.
				Console.WriteLine("Executing query: " + query);
				adapter.Fill(0, maxRows, table);
			}
		}
		finally
		{
			CloseConnection();
		}

		return table;
	}

	public override string GetLlmInstructions()
	{
		return "Write Oracle Sql Queries";
	}

	protected override string? CreateCopilotJoinInformation()
	{
		return null;
	}

	public CopilotRunResult CreateCopilotExploratoryBaseknowledge(string workingDir)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Collects table details through OracleCopilotHelper, serializes them with ValdetorJson and
	/// overwrites filePath. Any exception sets Success to false and records the message instead of
	/// propagating.
	/// </summary>
	public CopilotRunResult CreateCopilotTableInfo(string filePath, string tableName)
	{
		CopilotRunResult runResult = new CopilotRunResult();

		try
		{
			// A new helper is built for each call and given this connector.
			var oracleHelper = new valdetor.Engine.Tranform.Connectors.Oracle.OracleCopilotHelper(this);

			var tableInfo = oracleHelper.CreateCopilotTableInfo(tableName, runResult);

			Console.WriteLine("Writing table info to file: " + filePath);

			var text = ValdetorJson.SerializeObject(tableInfo);
			File.WriteAllText(filePath, text);

			runResult.AddLine("Table " + tableName + " info created successfully");

			return runResult;
		}
		catch (Exception ex)
		{
			runResult.Success = false;
			runResult.AddLine("Error creating table info for " + tableName + ": " + ex.Message);

			return runResult;
		}

	}
}




/// <summary>
/// Marks connectors that can write per-table copilot info files; CreateCopilotBaseknowledge checks
/// for it before doing any file work.
/// </summary>
public interface ITransformConnectorCopilot
{
	public CopilotRunResult CreateCopilotTableInfo(string filePath, string tableName);

}
