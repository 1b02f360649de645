/*
 * Declares an Oracle table descriptor record and an empty information class.
 */
namespace valdetor.Engine.Tranform.Connectors.Oracle
{
    internal record OracleTableBaseInfo(string TableName, string Owner, string TableType, string TableComment);

    public class OracleTablesBaseInformation
    {

    }
}
