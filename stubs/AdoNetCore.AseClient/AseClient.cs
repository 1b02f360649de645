// A stand-in for the NuGet package AdoNetCore.AseClient (SAP/Sybase ASE provider), which no registry
// serves. Only the members the connectors call: a connection, a command and a data adapter; their body is
// shared with the other provider stand-ins in stubs/DbProviderStandIn. It speaks
// no TDS: Open checks that the server in the connection string can be reached and then fails, as a
// provider does that cannot log in; commands on a closed connection fail as in any ADO.NET provider.
using System.Data.Common;
using Stubs.DbProviderStandIn;

namespace AdoNetCore.AseClient;

public class AseException : DbException
{
    public AseException(string message, Exception? inner = null) : base(message, inner) { }
}

public class AseConnection : StandInDbConnection
{
    public AseConnection(string connectionString) : base(connectionString) { }

    protected override string ServerName => "ASE";
    protected override int DefaultPort => 5000;
    protected override DbException CreateException(string message, Exception? inner = null) => new AseException(message, inner);
    protected override DbCommand CreateDbCommand() => new AseCommand("", this);
}

public class AseCommand : StandInDbCommand
{
    public AseCommand(string commandText, AseConnection? connection) : base(commandText, connection) { }
}

public class AseDataAdapter : DbDataAdapter
{
    public AseDataAdapter(AseCommand selectCommand) { SelectCommand = selectCommand; }
}
