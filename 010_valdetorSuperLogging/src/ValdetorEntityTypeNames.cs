/*
 * Entity type strings for StartLogAction's entityType argument or SetEntityType. Each value equals
 * its constant's name. Changing a value changes what new log entries contain, so queries over
 * older entries would no longer match.
 */
namespace valdetor.SuperLogging
{
	public class ValdetorEntityTypeNames
    {
		/// <summary>
		/// Block is separate from CalculatorBlock, FilterBlock, DashboardBlock and AlertBlock, so
		/// filtering on Block alone will not match entries logged with those.
		/// </summary>
		public const string Block = "Block";
		public const string CalculatorBlock = "CalculatorBlock";
		public const string FilterBlock = "FilterBlock";
		public const string DashboardBlock = "DashboardBlock";
		public const string AlertBlock = "AlertBlock";
		public const string Notebook = "Notebook";
		public const string Investigation = "Investigation";
		public const string Project = "Project";
		public const string Dashboard = "Dashboard";
		public const string DashboardPanel = "DashboardPanel";
		public const string Notification = "Notification";
		public const string Recommendation = "Recommendation";
		public const string Dataset = "Dataset";
		public const string Kanban = "Kanban";
		public const string Compare = "Compare";
		public const string Help = "Help";
		public const string TenantSettings = "TenantSettings";
		public const string Tenant = "Tenant";
		public const string Template = "Template";
		public const string Site = "Site";
		public const string OperationCenter = "OperationCenter";
		public const string Case = "Case";
		public const string DataSource = "DataSource";
		public const string User = "User";
		public const string Copilot = "Copilot";
		/// <summary>
		/// Holds the same text as ActionLogOutcomes.Error but is written to EntityType, not
		/// Outcome.
		/// </summary>
		public const string Error = "Error";
		public const string Enrichment = "Enrichment";
		public const string Apps = "Apps";
    }
}
