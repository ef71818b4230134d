/*
 * Helpers that HttpClient uses on every request: error classification, error text, applying
 * headers, and a polling wait that honours a cancellation source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Fidelity.Authentication
{
    public static class UnityWebRequestExtensions
    {
        /// <summary>
        /// Any result other than Success counts as an error, including protocol errors such as a
        /// 404 response.
        /// </summary>
        public static bool HasError(this UnityWebRequest request)
        {
            return !(request.result is UnityWebRequest.Result.Success);
        }

        public static string GetErrorText(this UnityWebRequest request)
        {
            return request.result == UnityWebRequest.Result.ConnectionError ? request.error : request.downloadHandler?.text;
        }

        public static void SetHeaders(this UnityWebRequest request, List<RequestHeader> requestHeaders)
        {
            // A null list means no extra headers; entries are applied in list order.
            if (requestHeaders != null)
            {
                for (var i = 0; i < requestHeaders.Count; i++)
                {
                    var requestHeader = requestHeaders[i];
                    request.SetRequestHeader(requestHeader.key, requestHeader.value);
                }
            }
        }

        /// <summary>
        /// Polls isDone and yields between checks. On cancellation it throws a RequestException
        /// with code 400 and no response body.
        /// </summary>
        public static async Task YieldUntilRequestIsDone(this UnityWebRequest request, CancellationTokenSource cancellationTokenSource)
        {
            while (!request.isDone)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    throw new HttpClient.RequestException("Client was stopped while waiting for response", 400);
                }
                await Task.Yield();
            }
        }
    }
}
