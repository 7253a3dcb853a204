/*
 * Sends the build and device id, plus an access token when given, as query parameters to the
 * update API's windows/get endpoint and returns the raw response body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
	internal static class GetDiffUpdateRequest
	{
		#region Public methods

		public static async Task<string> Send(string build, string accessToken = null)
		{
		    var dictionary = new Dictionary<string, object>
		    {
		        {"build", build},
		        {"uid", CryptoHelper.GetDeviceUUID()}
		    };

		    // A null, empty or whitespace token is left out of the query entirely.
		    if (!string.IsNullOrWhiteSpace(accessToken))
				dictionary.Add("access_token", accessToken);

			var query = HttpRequests.ObjectToQuery(dictionary);
			return await HttpRequests.GetRequest($"{GarsatraConstants.UpdateApiDomain}windows/get{query}");

		}

		#endregion
	}
}
