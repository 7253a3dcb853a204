/*
 * Queries the update API's windows/check endpoint for a release. The query holds a number derived
 * from OS bitness and channel, the device id, and the access token and build when they are given.
 * The raw response body is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Updater.Helpers.Requests
{
	internal static class GetFullReleaseRequest
	{
		#region Public methods

		public static async Task<string> Send(string channel, string build = null, string accessToken = null)
		{	
			// Starts at 64 or 32 by OS bitness, then "beta" divides by 4 (64→16, 32→8) and "alpha"
			// by 16 (64→4, 32→2). Any other channel, including null, keeps 64 or 32.
			int win = Environment.Is64BitOperatingSystem ? 64 : 32;
			switch (channel)
			{
				case "beta":
					win = win / 4;
					break;
				case "alpha":
					win = win / 16;
					break;
			}
				

		    var dictionary = new Dictionary<string, object>
		    {
		        {"win", win},
		        {"uid", CryptoHelper.GetDeviceUUID()}
		    };

		    if (!string.IsNullOrWhiteSpace(accessToken))
				dictionary.Add("access_token", accessToken);

			// The build is sent only when it is non-blank, unlike GetDiffUpdateRequest, where it
			// is always present.
			if (!string.IsNullOrWhiteSpace(build))
				dictionary.Add("build", build);

			var query = HttpRequests.ObjectToQuery(dictionary);
			return await HttpRequests.GetRequest($"{GarsatraConstants.UpdateApiDomain}windows/check{query}");

		}

		#endregion
	}
}
