// Stand-in for the Unity engine's UnityWebRequest, which can't be had here: only the members that
// src/ calls. It sends a real HTTP request with System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        /// <summary>
        /// Unity's UnityWebRequest.Result also has DataProcessingError; this stub never reports it.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient Client = new HttpClient();

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private Task sending;

        public string method = kHttpVerbGET;
        public UploadHandlerRaw uploadHandler;
        public DownloadHandlerBuffer downloadHandler;

        public UnityWebRequest(string url)
        {
            uri = new Uri(url);
        }

        public Uri uri { get; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => sending != null && sending.IsCompleted;

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Starts the request and returns at once; isDone turns true when it has ended.
        /// </summary>
        public void SendWebRequest()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), uri);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null)
                {
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
            }
            foreach (var header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            // Unlike Unity, whose SendWebRequest returns a UnityWebRequestAsyncOperation, this
            // stub returns nothing and finishes the request on a thread-pool thread, so callers
            // can only poll isDone.
            sending = Task.Run(() => Send(message));
        }

        private async Task Send(HttpRequestMessage message)
        {
            try
            {
                using (var response = await Client.SendAsync(message, abort.Token))
                {
                    responseCode = (long)response.StatusCode;
                    var text = await response.Content.ReadAsStringAsync(abort.Token);
                    if (downloadHandler != null)
                    {
                        downloadHandler.text = text;
                    }
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        result = Result.ProtocolError;
                    }
                }
            }
            catch (Exception e)
            {
                responseCode = 0;
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Aborts a request that is still running.
        /// </summary>
        public void Dispose()
        {
            abort.Cancel();
        }
    }

    public class UploadHandlerRaw
    {
        public readonly byte[] data;
        public string contentType;

        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; }
    }
}
