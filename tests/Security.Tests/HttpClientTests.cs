/*
 * Exercises the program's HttpClient directly: first each verb against AuthServer with a token in
 * the headers, then three kinds of failure. Each failure is thrown as RequestException with the
 * code a caller sees: the backend's 401 with its body, 0 when nothing listens, and 400 when the
 * client's CancellationTokenSource is already cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Authentication;
using UnityEngine;
using Xunit;

namespace Security.Tests
{
    public class HttpClientTests : BackendTest
    {
        [Fact]
        public async Task EachVerbReturnsTheBodyAndCarriesItsHeadersAndBody()
        {
            // AuthServer takes the Viveport user token as the identity, so ann is the name in each
            // echo.
            var signIn = await new HttpAuthenticationClient(httpClient, backend.baseUrl).AuthenticateViveportUser("ann", "1");
            var headers = new List<RequestHeader> { new RequestHeader("Authorization", signIn.token) };
            var url = backend.baseUrl + "/game";

            Assert.Equal("GET /game ann ", await httpClient.DoGet(url, headers));
            Assert.Equal("POST /game ann {\"a\":1}", await httpClient.DoPost(url, "{\"a\":1}", headers));
            Assert.Equal("PUT /game ann {\"a\":2}", await httpClient.DoPut(url, "{\"a\":2}", headers));
            Assert.Equal("PATCH /game ann {\"a\":3}", await httpClient.DoPatch(url, "{\"a\":3}", headers));
            Assert.Equal("DELETE /game ann {\"a\":4}", await httpClient.DoDelete(url, "{\"a\":4}", headers));
            // A null body on DELETE sends none, so the echo ends after the identity.
            Assert.Equal("DELETE /game ann ", await httpClient.DoDelete(url, null, headers));
        }

        [Fact]
        public async Task ARefusedRequestThrowsItsCodeAndBody()
        {
            var url = backend.baseUrl + "/game";
            // No headers at all, so AuthServer answers every verb with 401 "Not signed in".
            foreach (var send in new Func<Task<string>>[] { () => httpClient.DoGet(url), () => httpClient.DoPost(url, "{}"), () => httpClient.DoDelete(url) })
            {
                var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(send);
                Assert.Equal(401, refused.responseCode);
                Assert.Equal("Not signed in", refused.responseBody);
            }
        }

        [Fact]
        public async Task AClosedPortGivesCodeZero()
        {
            // FreePort releases the port it found, so nothing listens there and the connection
            // fails.
            var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(() => httpClient.DoGet("http://127.0.0.1:" + Backend.FreePort() + "/game"));
            Assert.Equal(0, refused.responseCode);
        }

        [Fact]
        public async Task ACancelledClientGivesCode400()
        {
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            var stopped = new HttpClient(Debug.unityLogger, cancelled);
            var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(() => stopped.DoGet(backend.baseUrl + "/game"));
            Assert.Equal(400, refused.responseCode);
        }
    }
}
