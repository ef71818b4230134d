using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.Authentication;
using UnityEngine;
using Xunit;

namespace Security.Tests
{
    public class HttpClientTests : IDisposable
    {
        private readonly Backend backend = new Backend();
        private readonly HttpClient client = new HttpClient(Debug.unityLogger, new CancellationTokenSource());

        public void Dispose()
        {
            backend.Dispose();
        }

        [Fact]
        public async Task EachVerbReturnsTheBodyAndCarriesItsHeadersAndBody()
        {
            var signIn = await new HttpAuthenticationClient(client, backend.baseUrl).AuthenticateViveportUser("ann", "1");
            var headers = new List<RequestHeader> { new RequestHeader("Authorization", signIn.token) };
            var url = backend.baseUrl + "/game";

            Assert.Equal("GET /game ann ", await client.DoGet(url, headers));
            Assert.Equal("POST /game ann {\"a\":1}", await client.DoPost(url, "{\"a\":1}", headers));
            Assert.Equal("PUT /game ann {\"a\":2}", await client.DoPut(url, "{\"a\":2}", headers));
            Assert.Equal("PATCH /game ann {\"a\":3}", await client.DoPatch(url, "{\"a\":3}", headers));
            Assert.Equal("DELETE /game ann {\"a\":4}", await client.DoDelete(url, "{\"a\":4}", headers));
            Assert.Equal("DELETE /game ann ", await client.DoDelete(url, null, headers));
        }

        [Fact]
        public async Task ARefusedRequestThrowsItsCodeAndBody()
        {
            var url = backend.baseUrl + "/game";
            foreach (var send in new Func<Task<string>>[] { () => client.DoGet(url), () => client.DoPost(url, "{}"), () => client.DoDelete(url) })
            {
                var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(send);
                Assert.Equal(401, refused.responseCode);
                Assert.Equal("Not signed in", refused.responseBody);
            }
        }

        [Fact]
        public async Task AClosedPortGivesCodeZero()
        {
            var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(() => client.DoGet("http://127.0.0.1:" + Backend.FreePort() + "/game"));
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
