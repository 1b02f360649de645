// A stand-in for the NuGet package AdoNetCore.AseClient (SAP/Sybase ASE provider), which no registry
// serves. Only the members the connectors call: a connection, a command and a data adapter. It speaks
// no TDS: Open checks that the server in the connection string can be reached and then fails, as a
// provider does that cannot log in; commands on a closed connection fail as in any ADO.NET provider.
using System.Data;
using System.Data.Common;
using System.Net.Sockets;

namespace AdoNetCore.AseClient;

public class AseException : DbException
{
    public AseException(string message, Exception? inner = null) : base(message, inner) { }
}

public class AseConnection : DbConnection
{
    private ConnectionState state = ConnectionState.Closed;
    private string connectionString;

    public AseConnection(string connectionString) { this.connectionString = connectionString ?? ""; }

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string ConnectionString { get => connectionString; set => connectionString = value ?? ""; }
    public override string Database => Setting("Database", "Initial Catalog") ?? "";
    public override string DataSource => Setting("Data Source", "Server", "Host") ?? "";
    public override string ServerVersion => "";
    public override ConnectionState State => state;

    private string? Setting(params string[] keys)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        foreach (var key in keys)
            if (builder.TryGetValue(key, out var value) && value is not null && $"{value}" != "")
                return $"{value}";
        return null;
    }

    public override void Open()
    {
        var host = DataSource;
        if (host == "")
            throw new AseException("The connection string names no server (Data Source).");
        var port = int.TryParse(Setting("Port"), out var p) ? p : 5000;
        var timeout = int.TryParse(Setting("Connect Timeout", "ConnectionTimeout"), out var t) ? t : 15;
        try
        {
            using var client = new TcpClient();
            if (!client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(timeout)))
                throw new TimeoutException($"no answer within {timeout} s");
        }
        catch (Exception ex)
        {
            var cause = ex is AggregateException agg ? agg.GetBaseException() : ex;
            throw new AseException($"Unable to connect to the ASE server {host}:{port}: {cause.Message}", cause);
        }
        throw new AseException($"The ASE server {host}:{port} was reached, but this stand-in provider cannot log in to it.");
    }

    public override void Close() => state = ConnectionState.Closed;
    public override void ChangeDatabase(string databaseName) => throw new InvalidOperationException("The connection is not open.");
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new InvalidOperationException("The connection is not open.");
    protected override DbCommand CreateDbCommand() => new AseCommand("", this);
}

public class AseCommand : DbCommand
{
    public AseCommand(string commandText, AseConnection? connection)
    {
        CommandText = commandText;
        DbConnection = connection;
    }

    [System.Diagnostics.CodeAnalysis.AllowNull]
    public override string CommandText { get; set; } = "";
    public override int CommandTimeout { get; set; } = 30;
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    protected override DbConnection? DbConnection { get; set; }
    protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException("This stand-in takes no parameters.");
    protected override DbTransaction? DbTransaction { get; set; }

    private InvalidOperationException NotOpen() => new("ExecuteReader requires an open connection; the connection's current state is " + (DbConnection?.State ?? ConnectionState.Closed) + ".");
    public override void Cancel() { }
    public override void Prepare() => throw NotOpen();
    protected override DbParameter CreateDbParameter() => throw new NotSupportedException("This stand-in takes no parameters.");
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw NotOpen();
    public override int ExecuteNonQuery() => throw NotOpen();
    public override object? ExecuteScalar() => throw NotOpen();
}

public class AseDataAdapter : DbDataAdapter
{
    public AseDataAdapter(AseCommand selectCommand) { SelectCommand = selectCommand; }
}
