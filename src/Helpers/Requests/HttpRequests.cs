/*
 * Performs GET requests with a 60-second timeout and returns the response body as text.
 * Non-success statuses become ProxyException for 407 and HttpException otherwise. GetRequest wraps
 * any other error in TransportException, so callers only see TransportException-derived failures.
 * ObjectToQuery builds the query strings that the request classes append to their URLs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Updater.Helpers.Exceptions;

namespace Updater.Helpers.Requests
{
	internal static class HttpRequests
	{
		#region Constants

		private static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(60);
		private const string PerformRequestProxyExceptMessage = "Received 407. Server answer: {0}";

		#endregion

		#region Public methods

		public static async Task<string> GetRequest(string url)
		{
			try
			{
				return await GetStreamAsync(url);
			}
			catch (TransportException)
			{
				// Proxy and HTTP exceptions already derive from TransportException, so they are
				// rethrown unchanged rather than wrapped a second time.
				throw;
			}
			catch (Exception ex)
			{
				// Other failures, including the cancellation from the timeout, become a
				// TransportException with the same message that wraps the original.
				throw new TransportException(ex.Message, ex);
			}
		}

		public static string ObjectToQuery(object content)
		{
			// A dictionary becomes one property per key. Only values are URL-encoded, so
			// {"build":"1 2","win":64} gives "?build=1+2&win=64", and an empty input gives just
			// "?".
			JObject jObject = JObject.FromObject(content);
			var query = string.Join("&", jObject.Children().Cast<JProperty>()
				.Select(jp => jp.Name + "=" + HttpUtility.UrlEncode(jp.Value.ToString())));
			return "?" + query;
		}

		#endregion

		#region Private methods

		private static async Task<string> GetStreamAsync(string url)
		{
			// A fresh client is created and disposed on every call.
			using (var client = new HttpClient())
			{
				using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url)))
				{
					using (var cts = new CancellationTokenSource(TimeOut))
					{
						// ResponseHeadersRead returns once headers arrive. The timeout token is
						// passed to SendAsync only, not to the body read that follows.
						using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token))
						{
							// The body is read before the status check so that error exceptions
							// can include the server's answer.
							string answer = await StreamToStringAsync(await response.Content.ReadAsStreamAsync());
							if (response.IsSuccessStatusCode)
								return answer;

							if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
								throw new ProxyException(string.Format(PerformRequestProxyExceptMessage, answer));

							throw new Updater.Helpers.Exceptions.HttpException(response.StatusCode, answer);
						}
					}
				}
			}
		}

		private static async Task<string> StreamToStringAsync(Stream stream)
		{
			// A null stream yields a null answer instead of an exception.
			if (stream == null)
				return null;

			using (StreamReader sr = new StreamReader(stream))
			{
				return await sr.ReadToEndAsync();
			}
		}

		#endregion
	}
}
