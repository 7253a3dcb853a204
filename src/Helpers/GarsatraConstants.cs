/*
 * Gives the two API base addresses, read from the application's default settings on every access.
 */
namespace Updater.Helpers
{
	public static class GarsatraConstants
	{
		public static string UpdateApiDomain => Properties.Settings.Default.UpdateApiDomain;
		public static string ApiDomain => Properties.Settings.Default.ApiDomain;
	}
}
