/*
 * Layer names for StartLogAction's applicationLayer argument or SetApplicationLayer.
 */
namespace valdetor.SuperLogging
{
	public class ValdetorApplicationLayers
    {
		public const string Engine = "Engine";
		public const string Studio = "Studio";
		public const string Database = "Database";
	}
}
