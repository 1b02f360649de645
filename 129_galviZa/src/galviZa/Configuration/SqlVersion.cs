
/*
 * Carries a SQL Server engine version as one settable string.
 */
namespace galviZa.Configuration
{
    public class SqlVersion
    {
        public string EngineVersion { get; set; }
    }
}
