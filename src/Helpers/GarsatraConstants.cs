namespace Updater.Helpers
{
	public static class GarsatraConstants
	{
		/// <summary>
		/// The trailing slash is required because request paths are appended directly.
		/// </summary>
		public const string UpdateApiDomain = "https://static.garsatra.com/updater/";
		/// <summary>
		/// No trailing slash; PingRequest adds "/ping" itself.
		/// </summary>
		public const string ApiDomain = "https://api.garsatra.com";        
	}
}
