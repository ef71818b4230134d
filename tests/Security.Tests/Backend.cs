using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Fidelity.Authentication;
using UnityEngine;
using Xunit;

// The token cache and the player settings are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The sign-in backend stand-in, started in-process on a free loopback port.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        public readonly string baseUrl = "http://127.0.0.1:" + FreePort();
        private readonly AuthServer server;

        public Backend(double tokenLifetimeMinutes = 60)
        {
            server = new AuthServer(baseUrl + "/", TimeSpan.FromMinutes(tokenLifetimeMinutes));
            server.Start();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// A backend of its own for each test, the program's HttpClient, and the player settings and the
    /// token cache that AuthenticationService reads, cleared before and after.
    /// </summary>
    public abstract class BackendTest : IDisposable
    {
        protected Backend backend = new Backend();
        protected readonly HttpClient httpClient = new HttpClient(Debug.unityLogger, new CancellationTokenSource());

        protected BackendTest()
        {
            ResetSettings();
        }

        public void Dispose()
        {
            backend.Dispose();
            ResetSettings();
        }

        /// <summary>
        /// As Unity's test-settings menu would store them.
        /// </summary>
        protected static void UseUserNamePassword(string userName, string password)
        {
            PlayerPrefs.SetString(AuthenticationService.AuthForceRgUserPasswordPrefsKey, "true");
            PlayerPrefs.SetString(AuthenticationService.AuthTestRgUserNamePlayerPrefsKey, userName);
            PlayerPrefs.SetString(AuthenticationService.AuthTestRgPasswordPlayerPrefsKey, password);
        }

        private static void ResetSettings()
        {
            PlayerPrefs.DeleteKey(AuthenticationService.AuthForceRgUserPasswordPrefsKey);
            PlayerPrefs.DeleteKey(AuthenticationService.AuthTestRgUserNamePlayerPrefsKey);
            PlayerPrefs.DeleteKey(AuthenticationService.AuthTestRgPasswordPlayerPrefsKey);
            new AuthenticationService(null, null).InvalidateCachedCredentials();
        }
    }
}
