/*
 * Performs HTTP requests with UnityWebRequest and returns the response body as text. Each verb
 * follows the same steps: attach the headers, send, and poll until the request is done or the
 * shared cancellation source is cancelled. It then returns the body on success, or logs a warning
 * and throws a RequestException carrying the status code and body. PATCH, PUT and POST share
 * DoUpdateAction, which sends a JSON body; DELETE builds its own request so its body can be null.
 * PATCH, PUT and DELETE log the request before sending; POST and GET do not.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Fidelity.Authentication
{
    public class HttpClient : IHttpClient
    {
        private readonly ILogger logger;
        /// <summary>
        /// This source is shared by every request; cancelling it makes pending waits throw a
        /// RequestException with code 400.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public HttpClient(ILogger logger, CancellationTokenSource cancellationTokenSource) {
            this.logger = logger;
            this.cancellationTokenSource = cancellationTokenSource;
        }
        /// <summary>
        /// Carries the HTTP status and the raw response body, so callers can inspect server error
        /// details as well as the message.
        /// </summary>
        public class RequestException: Exception
        {
            public readonly long responseCode;
            public readonly string responseBody;
            public RequestException(long responseCode, string responseBody)
            {
                this.responseCode = responseCode;
                this.responseBody = responseBody;
            }

            public RequestException(string message, long responseCode, string responseBody = null) : base(message)
            {
                this.responseCode = responseCode;
                this.responseBody = responseBody;
            }
        }
        
        public async Task<string> DoPatch(string url, string data, List<RequestHeader> requestHeaders = null)
        {
            LogRequest("PATCH", url, data);
            return await DoUpdateAction("PATCH", url, data, requestHeaders);
        }

        public async Task<string> DoPut(string url, string data, List<RequestHeader> requestHeaders = null)
        {
            LogRequest("PUT", url, data);
            return await DoUpdateAction("PUT", url, data, requestHeaders);
        }

        public async Task<string> DoPost(string url, string data, List<RequestHeader> requestHeaders = null)
        {
            return await DoUpdateAction("POST", url, data, requestHeaders);
        }

        public async Task<string> DoDelete(string url, string data = null, List<RequestHeader> requestHeaders = null)
        {
            // A null body is passed on as null instead of being encoded.
            var bodyRaw = data != null ? Encoding.Default.GetBytes(data) : null;
            LogRequest("DELETE", url, data);
            using (var request = new UnityWebRequest(url))
            {
                request.uploadHandler = new UploadHandlerRaw(bodyRaw){contentType = "application/json"};
                request.method = "DELETE";
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetHeaders(requestHeaders);
                // The operation returned by SendWebRequest is not awaited; completion is detected
                // by polling isDone in YieldUntilRequestIsDone.
                request.SendWebRequest();
                await request.YieldUntilRequestIsDone(cancellationTokenSource);
                if (!request.HasError())
                {
                    return request.downloadHandler.text;
                }
                LogError(request);
                var body = request?.downloadHandler?.text;
                throw new RequestException(request.error, request.responseCode, body);
            }
            
        }

        /// <summary>
        /// Shared by PATCH, PUT and POST. data is encoded directly, so it must be non-null, because
        /// GetBytes throws ArgumentNullException on null. The body is labelled application/json.
        /// </summary>
        private async Task<string> DoUpdateAction(string httpMethod, string url, string data, List<RequestHeader> requestHeaders = null)
        {
            byte[] bodyRaw = Encoding.Default.GetBytes(data);            
            using (var request = new UnityWebRequest(url))
            {
                request.uploadHandler = new UploadHandlerRaw(bodyRaw){contentType = "application/json"};
                request.method = httpMethod;
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetHeaders(requestHeaders);
                request.SendWebRequest();
                await request.YieldUntilRequestIsDone(cancellationTokenSource);

                if (!request.HasError())
                {
                    return request.downloadHandler.text;
                }
                LogError(request);
                var body = request?.downloadHandler?.text;
                throw new RequestException(request.error, request.responseCode, body);
            }
            
        }

        /// <summary>
        /// Unlike the other verbs, this one checks directly against Result.Success, which is the
        /// same condition HasError tests.
        /// </summary>
        public async Task<string> DoGet(string url, List<RequestHeader> requestHeaders = null)
        {
            using (var request = new UnityWebRequest(url))
            {
                request.method = UnityWebRequest.kHttpVerbGET;
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetHeaders(requestHeaders);
                request.SendWebRequest();
                await request.YieldUntilRequestIsDone(cancellationTokenSource);
                if (request.result == UnityWebRequest.Result.Success) {
                    return request.downloadHandler.text;
                }
                else {
                    LogError(request);
                    var body = request?.downloadHandler?.text;
                    throw new RequestException(request.error, request.responseCode, body);
                }
            }
        }
        
        /// <summary>
        /// Writes the method, URL and body on one line; the body is logged verbatim.
        /// </summary>
        private void LogRequest(string method, string url, string data) 
        {
            logger.Log($"[HttpClient] {method} {url} -d\"{data}\" ");
        }

        /// <summary>
        /// Logs the status code, error text, method and URI. For a connection error the text is the
        /// error message; otherwise it is the response body.
        /// </summary>
        private void LogError(UnityWebRequest request)
        {
            var errorText = request.GetErrorText();
            logger.LogWarning("HttpClient", $"[HttpClient] Got {request.responseCode} ({errorText}) on a request to {request.method}:{request.uri}");
        }
    }
}
