// The shared body of the database-provider stand-ins (AdoNetCore.AseClient, System.Data.H2, Vertica.Data),
// whose packages no registry serves. Only what the connectors call: a connection, a command and a data
// adapter. They speak no wire protocol: Open checks that the server in the connection string can be reached
// and then fails, as a provider does that cannot log in; commands on a closed connection fail as in any
// ADO.NET provider.
using System.Data;
using System.Data.Common;
using System.Net.Sockets;

namespace Stubs.DbProviderStandIn;

public abstract class StandInDbConnection : DbConnection
{
    private ConnectionState state = ConnectionState.Closed;
    private string connectionString;

    protected StandInDbConnection(string connectionString) { this.connectionString = connectionString ?? ""; }

    /// <summary>The server's name in messages, e.g. "H2".</summary>
    protected abstract string ServerName { get; }
    protected abstract int DefaultPort { get; }
    protected abstract DbException CreateException(string message, Exception? inner = null);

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
            throw CreateException("The connection string names no server (Data Source).");
        var port = int.TryParse(Setting("Port"), out var p) ? p : DefaultPort;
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
            throw CreateException($"Unable to connect to the {ServerName} server {host}:{port}: {cause.Message}", cause);
        }
        throw CreateException($"The {ServerName} server {host}:{port} was reached, but this stand-in provider cannot log in to it.");
    }

    public override void Close() => state = ConnectionState.Closed;
    public override void ChangeDatabase(string databaseName) => throw new InvalidOperationException("The connection is not open.");
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new InvalidOperationException("The connection is not open.");
}

public abstract class StandInDbCommand : DbCommand
{
    protected StandInDbCommand(string commandText, DbConnection? connection)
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
