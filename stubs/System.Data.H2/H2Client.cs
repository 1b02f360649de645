// A stand-in for the NuGet package System.Data.H2 (ADO.NET provider for the H2 database), which no registry
// serves. Only the members the connectors call: a connection, a command and a data adapter; their body is
// shared with the other provider stand-ins in stubs/DbProviderStandIn. It speaks
// no H2 protocol: Open checks that the server in the connection string can be reached and then fails, as a
// provider does that cannot log in; commands on a closed connection fail as in any ADO.NET provider.
using System.Data.Common;
using Stubs.DbProviderStandIn;

namespace System.Data.H2;

public class H2Exception : DbException
{
    public H2Exception(string message, Exception? inner = null) : base(message, inner) { }
}

public class H2Connection : StandInDbConnection
{
    public H2Connection(string connectionString) : base(connectionString) { }

    protected override string ServerName => "H2";
    protected override int DefaultPort => 9092;
    protected override DbException CreateException(string message, Exception? inner = null) => new H2Exception(message, inner);
    protected override DbCommand CreateDbCommand() => new H2Command("", this);
}

public class H2Command : StandInDbCommand
{
    public H2Command(string commandText, H2Connection? connection) : base(commandText, connection) { }
}

public class H2DataAdapter : DbDataAdapter
{
    public H2DataAdapter(H2Command selectCommand) { SelectCommand = selectCommand; }
}
