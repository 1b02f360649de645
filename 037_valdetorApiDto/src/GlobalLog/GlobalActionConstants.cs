namespace valdetor.Api.Dto.GlobalLog
{
	/// <summary>
	/// The action names of the global log entries the apps pages and the application state send
	/// (GlobalLogRequest.action), beside the inline ones such as "SessionStart" and "OpenProject".
	/// </summary>
	public static class GlobalActionConstants
	{
		public const string ListApps = "ListApps";

		public const string LoadApp = "LoadApp";

		public const string LoadAppItem = "LoadAppItem";
	}
}
