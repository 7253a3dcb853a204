/*
 * Sends the device id, plus an access token when one is non-blank, to the update API's
 * windows/updater endpoint and returns the raw response body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
	internal static class SelfUpdateRequest
	{
		#region Public methods

		public static async Task<string> Send(string accessToken = null)
		{
		    var dictionary = new Dictionary<string, object>
		    {
		        {"uid", CryptoHelper.GetDeviceUUID()}
		    };

		    if (!string.IsNullOrWhiteSpace(accessToken))
				dictionary.Add("access_token", accessToken);

			var query = HttpRequests.ObjectToQuery(dictionary);
			return await HttpRequests.GetRequest($"{GarsatraConstants.UpdateApiDomain}windows/updater{query}");

		}

		#endregion
	}
}
