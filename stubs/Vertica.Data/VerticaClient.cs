// A stand-in for the Vertica ADO.NET provider (Vertica.Data), which no registry
// serves. Only the members the connectors call: a connection, a command and a data adapter; their body is
// shared with the other provider stand-ins in stubs/DbProviderStandIn. It speaks
// no Vertica protocol: Open checks that the server in the connection string can be reached and then fails, as a
// provider does that cannot log in; commands on a closed connection fail as in any ADO.NET provider.
using System.Data.Common;
using Stubs.DbProviderStandIn;

namespace Vertica.Data.VerticaClient;

public class VerticaException : DbException
{
    public VerticaException(string message, Exception? inner = null) : base(message, inner) { }
}

public class VerticaConnection : StandInDbConnection
{
    public VerticaConnection(string connectionString) : base(connectionString) { }

    protected override string ServerName => "Vertica";
    protected override int DefaultPort => 5433;
    protected override DbException CreateException(string message, Exception? inner = null) => new VerticaException(message, inner);
    protected override DbCommand CreateDbCommand() => new VerticaCommand("", this);
}

public class VerticaCommand : StandInDbCommand
{
    public VerticaCommand(string commandText, VerticaConnection? connection) : base(commandText, connection) { }
}

public class VerticaDataAdapter : DbDataAdapter
{
    public VerticaDataAdapter(VerticaCommand selectCommand) { SelectCommand = selectCommand; }
}
