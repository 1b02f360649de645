/*
 * Maps a connector name to a concrete connector class and builds connector instances from a name,
 * a connection string and a command timeout. GetAllConnectors holds the name and type list, and
 * GetAllConnectorNames projects the names from it. GetTransformConnector picks the class through
 * its own switch, constructs it with the connection string, sets CommandTimeout and returns it.
 * When no case matches, the names from the list are joined into the exception message.
 */
using valdetor.Engine.Transform.Connectors;
using valdetor.Engine.Tranform.Connectors.Oracle;
using valdetor.Engine.Tranform.Connectors.SqlServer;
using valdetor.Engine.Transform.Netsuite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.TranformData
{
    /// <summary>
    /// Pairs the name a caller passes as a connector type with the connector class listed for it.
    /// </summary>
    public record ConnectorInfo(string ConnectorName, Type ConnectorType)

    {
    }

    public class ValdetorTransformConnectorFactory
    {
        /// <summary>
        /// Builds a new list on every call and returns it as an array, so a caller can change the
        /// result without affecting later calls. Entries keep the order written here, and that
        /// order is reused for the names in GetTransformConnector's error message.
        /// </summary>
        public static ConnectorInfo[] GetAllConnectors()
        {
            var connectors = new List<ConnectorInfo>
            {
                new ("SQLITE", typeof(ValdetorSQLiteConnector)),
                new ("SQLSERVER", typeof(ValdetorSqlServerConnector)),
                new ("ODBC", typeof(ValdetorOdbcConnector)),
                new ("SAPHANA", typeof(ValdetorSapHanaConnector)),
                new ("SNOWFLAKE", typeof(ValdetorSnowflakeServerConnector)),
                new ("NETSUITE", typeof(ValdetorNetsuiteConnector)),
                new ("TERADATA", typeof(ValdetorTeradataConnector)),
                new ("FIREBIRD", typeof(ValdetorFirebirdConnector)),
                new ("H2", typeof(ValdetorH2Connector)),
                new ("MYSQL", typeof(ValdetorMySqlConnector)),
                new ("ORACLE", typeof(ValdetorOracleConnector)),
                new ("POSTGRESQL", typeof(ValdetorPostgreSqlConnector)),
                new ("DB2", typeof(ValdetorDb2Connector)),
                new ("MSACCESS", typeof(ValdetorAccessConnector)),
            };

            return connectors.ToArray();
        }

        public static string[] GetAllConnectorNames()
        {
            // Returns only the names, in the same order as GetAllConnectors.
            return GetAllConnectors().Select(p => p.ConnectorName).ToArray();
        }
                  
        /// <summary>
        /// Matching is exact and case-sensitive. "SQLITE" builds a SQLite connector, while "sqlite"
        /// or null matches no case and ends in the ArgumentException below. The connection string
        /// is passed to the constructor unchanged.
        /// </summary>
        public static ValdetorTransformConnectorBase GetTransformConnector(string transformConnectorType, string connectionString, int commandTimeout)
        {
            ValdetorTransformConnectorBase? output = null;

            switch (transformConnectorType)
            {
                case "SQLITE":
                    output = new ValdetorSQLiteConnector(connectionString);
                    break;

                case "SQLSERVER":
                    output = new ValdetorSqlServerConnector(connectionString);
                    break;

                case "ODBC":
                    output = new ValdetorOdbcConnector(connectionString);
                    break;

                case "SAPHANA":
                    output = new ValdetorSapHanaConnector(connectionString);
                    break;

                case "SNOWFLAKE":
                    output = new ValdetorSnowflakeServerConnector(connectionString);
                    break;

                case "NETSUITE":
                    output = new ValdetorNetsuiteConnector(connectionString);
                    break;

                case "TERADATA":
                    output = new ValdetorTeradataConnector(connectionString);
                    break;

                case "FIREBIRD":
                    output = new ValdetorFirebirdConnector(connectionString);
                    break;

                case "H2":
                    output = new ValdetorH2Connector(connectionString);
                    break;

                case "MYSQL":
                    output = new ValdetorMySqlConnector(connectionString);
                    break;

                case "ORACLE":
                    output = new ValdetorOracleConnector(connectionString);
                    break;

                case "POSTGRESQL":
                    output = new ValdetorPostgreSqlConnector(connectionString);
                    break;

                case "MSACCESS":
                    output = new ValdetorAccessConnector(connectionString);
                    break;
            }

            // The timeout is set on the finished object rather than passed to the constructor. It
            // is only set when a case matched.
            if (output is not null)
            {
                output.CommandTimeout = commandTimeout;
                return output;
            }

            // For input "XYZ", the message reads "Couldn't create connector as type: XYZ.
            // Available types: SQLITE, SQLSERVER, ..." and continues through the remaining listed
            // names.
            var availableConnectors = string.Join(", ", GetAllConnectorNames());

            throw new ArgumentException($"Couldn't create connector as type: {transformConnectorType}. Available types: {availableConnectors}");
        }
    }
}
