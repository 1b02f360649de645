/*
 * Fixed activity-name strings for StartLogAction's activityName argument or ActivityName. Each
 * value equals its constant's name, so every caller writes the same text.
 */
namespace valdetor.SuperLogging
{
	public class ValdetorActivityNames
	{
		/// <summary>
		/// Add, Edit and Delete each have three names, with Begin or Ended placed after the verb.
		/// </summary>
		public const string AddBegin = "AddBegin";
		public const string Add = "Add";
		public const string AddEnded = "AddEnded";
		public const string EditBegin = "EditBegin";
		public const string Edit = "Edit";
		public const string EditEnded = "EditEnded";
		public const string DeleteBegin = "DeleteBegin";
		public const string Delete = "Delete";
		public const string DeleteEnded = "DeleteEnded";
		/// <summary>
		/// Upload puts Begin and End before the verb instead, so log filters must match these exact
		/// strings.
		/// </summary>
		public const string BeginUpload = "BeginUpload";
		public const string Upload = "Upload";
		public const string EndUpload = "EndUpload";
		public const string Login = "Login";
		public const string Logout = "Logout";
		public const string Reorder = "Reorder";
		public const string Save = "Save";
		public const string Load = "Load";
		public const string Execute = "Execute";
		public const string View = "View";
		public const string Initialize = "Initialize";
		public const string OnAfterRender = "OnAfterRender";
		public const string Share= "Share";
		public const string Export = "Export";
		public const string Click = "Click";
		public const string Select = "Select";
		public const string Navigation = "Navigation";
		public const string Copy = "Copy";

	}
}
