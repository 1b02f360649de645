/*
 * Names a data source together with the connector type and connection string used to reach it; the
 * properties are init-only.
 */
namespace valdetor.Engine.TranformData
{
	public record TransformFileConnectorSetting(string DataSourceName, string ConnectorType, string ConnectionString)
	{
		public string DataSourceName { get; init; } = DataSourceName;
		public string ConnectorType { get; init; } = ConnectorType;
		public string ConnectionString { get; init; } = ConnectionString;
	}
}
