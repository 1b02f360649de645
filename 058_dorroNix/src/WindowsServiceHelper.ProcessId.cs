namespace dorroNix
{
	public static partial class WindowsServiceHelper
	{
		private static int GetServiceProcessId(string serviceName) => valdetor.Installer.WindowsServiceHelper.GetServiceProcessId(serviceName);
	}
}
