/*
 * Drives each update-service request against a local HttpListener and checks its path, query
 * parameters and returned body. It also checks how GetRequest turns failure statuses and a missing
 * server into exceptions. The constructor picks a free port, starts the listener and points both
 * API domain settings at it. Every test then starts a Send without awaiting it, serves that
 * request with Answer, and only afterwards awaits the result. Settings.Default is shared process
 * state, so each test depends on the constructor having just set it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Updater.Helpers;
using Updater.Helpers.Exceptions;
using Updater.Helpers.Requests;
using Updater.Properties;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Points the update service's settings at an HttpListener on 127.0.0.1 and sends the requests as App does.
    /// </summary>
    public class RequestTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;

        public RequestTests()
        {
            // Binding to port 0 lets the OS choose a free port, and the probe is stopped at once
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            // HttpListener prefixes must end in a slash, which _root does.
            _listener.Prefixes.Add(_root);
            _listener.Start();
            // UpdateApiDomain keeps the trailing slash and ApiDomain drops it, and the path
            // assertions below confirm that requests still reach /windows/... and /ping.
            Settings.Default["UpdateApiDomain"] = _root;
            Settings.Default["ApiDomain"] = _root.TrimEnd('/');
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test, so each test's own listener is closed
            // here.
            _listener.Close();
        }

        /// <summary>
        /// Answers the next request with the status and body, and returns that request.
        /// </summary>
        private async Task<HttpListenerRequest> Answer(HttpStatusCode status, string body)
        {
            // This waits until a client connects, which is why callers start Send first; awaiting
            // Send before Answer would never complete.
            var context = await _listener.GetContextAsync();
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = (int)status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response completes it, which lets the pending Send read the body and
            // finish.
            context.Response.Close();
            return context.Request;
        }

        [Fact]
        public async Task SelfUpdateRequest_SendsUidAndTokenOnlyWhenNotBlank()
        {
            // The token contains a space, and the assertion shows it arrives intact after
            // query-string decoding.
            var sent = SelfUpdateRequest.Send("token 1");
            var request = await Answer(HttpStatusCode.OK, "{\"items\":[]}");
            Assert.Equal("GET", request.HttpMethod);
            Assert.Equal("/windows/updater", request.Url.AbsolutePath);
            Assert.Equal(CryptoHelper.GetDeviceUUID(), request.QueryString["uid"]);
            Assert.Equal("token 1", request.QueryString["access_token"]);
            Assert.Equal("{\"items\":[]}", await sent);

            // A whitespace-only token counts as blank, so access_token is left out entirely.
            sent = SelfUpdateRequest.Send(" ");
            request = await Answer(HttpStatusCode.OK, "{}");
            await sent;
            Assert.Null(request.QueryString["access_token"]);
        }

        [Fact]
        public async Task GetFullReleaseRequest_SendsArchitectureByChannelAndBuildWhenGiven()
        {
            // Expected win values come from OS bitness and channel: on 64-bit, stable sends 64,
            // beta 16 and alpha 4; on 32-bit they are 32, 8 and 2.
            var win = Environment.Is64BitOperatingSystem ? 64 : 32;

            var sent = GetFullReleaseRequest.Send("stable");
            var request = await Answer(HttpStatusCode.OK, "{}");
            await sent;
            Assert.Equal("/windows/check", request.Url.AbsolutePath);
            Assert.Equal(win.ToString(), request.QueryString["win"]);
            Assert.Equal(CryptoHelper.GetDeviceUUID(), request.QueryString["uid"]);
            // Without a build argument no build parameter is sent at all.
            Assert.Null(request.QueryString["build"]);

            sent = GetFullReleaseRequest.Send("beta", "1.2.3");
            request = await Answer(HttpStatusCode.OK, "{}");
            await sent;
            Assert.Equal((win / 4).ToString(), request.QueryString["win"]);
            Assert.Equal("1.2.3", request.QueryString["build"]);

            sent = GetFullReleaseRequest.Send("alpha");
            request = await Answer(HttpStatusCode.OK, "{}");
            await sent;
            Assert.Equal((win / 16).ToString(), request.QueryString["win"]);
        }

        [Fact]
        public async Task GetDiffUpdateRequest_SendsBuildAndUid()
        {
            var sent = GetDiffUpdateRequest.Send("1.2.3");
            var request = await Answer(HttpStatusCode.OK, "{\"items\":[]}");
            Assert.Equal("/windows/get", request.Url.AbsolutePath);
            Assert.Equal("1.2.3", request.QueryString["build"]);
            Assert.Equal(CryptoHelper.GetDeviceUUID(), request.QueryString["uid"]);
            Assert.Equal("{\"items\":[]}", await sent);
        }

        [Fact]
        public async Task PingRequest_GetsPingOnApiDomain()
        {
            var sent = PingRequest.Send();
            var request = await Answer(HttpStatusCode.OK, "pong");
            Assert.Equal("/ping", request.Url.AbsolutePath);
            Assert.Equal("pong", await sent);
        }

        [Fact]
        public async Task GetRequest_ThrowsByStatusAndOnNoServer()
        {
            // A 404 gives an HttpException that carries the status and the response body as
            // ServerAnswer.
            var sent = HttpRequests.GetRequest(_root + "windows/check");
            await Answer(HttpStatusCode.NotFound, "no such build");
            var notFound = await Assert.ThrowsAsync<HttpException>(() => sent);
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.Equal("no such build", notFound.ServerAnswer);
            Assert.Contains("Received exception with HTTP status code: NotFound", notFound.Message);

            sent = HttpRequests.GetRequest(_root + "windows/check");
            // A 407 maps to its own ProxyException type rather than the generic HttpException.
            await Answer(HttpStatusCode.ProxyAuthenticationRequired, "proxy");
            await Assert.ThrowsAsync<ProxyException>(() => sent);

            // With the listener closed nothing answers on the port, so the failure surfaces as a
            // TransportException instead of an HTTP status.
            _listener.Close();
            await Assert.ThrowsAsync<TransportException>(() => HttpRequests.GetRequest(_root + "windows/check"));
        }
    }
}
