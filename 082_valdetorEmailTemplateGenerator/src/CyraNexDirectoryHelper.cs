using System.IO;
using valdetor.Studio.Types;

namespace valdetor.Email.TemplateGenerator
{
	/// <summary>
	/// Folders of the Studio's web root that the e-mail templates read from.
	/// </summary>
	internal static class CyraNexDirectoryHelper
	{
		/// <summary>
		/// The "oem" folder under the web root, where the server settings keep an uploaded OEM logo.
		/// </summary>
		public static string GetOEMFolderDirectory()
		{
			return Path.Combine(CyraNexStaticInfo.WwwRoot ?? "", "oem");
		}
	}
}
