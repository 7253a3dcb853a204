/*
 * Sends a GET to the API domain's /ping path and returns the response body.
 */
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
	internal static class PingRequest
	{
		public static async Task<string> Send()
		{
			return await HttpRequests.GetRequest(GarsatraConstants.ApiDomain + "/ping");
		}
	}
}
