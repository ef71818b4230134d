// The library's example: it plays the game's part, signs in and sends one authenticated request.
// Arguments: the backend's base URL (default http://127.0.0.1:5080), then an optional username and
// password; without a username it signs in through Steam.
using System;
using System.Threading;
using Fidelity.Authentication;
using UnityEngine;

var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
if (args.Length > 1)
{
    // As Unity's test-settings menu would store them.
    PlayerPrefs.SetString(AuthenticationService.AuthForceRgUserPasswordPrefsKey, "true");
    PlayerPrefs.SetString(AuthenticationService.AuthTestRgUserNamePlayerPrefsKey, args[1]);
    PlayerPrefs.SetString(AuthenticationService.AuthTestRgPasswordPlayerPrefsKey, args.Length > 2 ? args[2] : "");
}

var httpClient = new HttpClient(Debug.unityLogger, new CancellationTokenSource());
var authClient = new HttpAuthenticationClient(httpClient, baseUrl);
var service = new AuthenticationService(authClient, new AuthenticationService.PlatformCredentialsProvider());
var authenticatedClient = new AuthenticatedHttpClient(httpClient, service);

try
{
    var authenticationData = await service.GetAuthenticationData();
    Console.WriteLine($"Signed in: {authenticationData}, display name: {authenticationData.userData.displayName}");
    Console.WriteLine(await authenticatedClient.DoPost(baseUrl + "/example", "{\"hello\":\"world\"}"));
    return 0;
}
catch (HttpClient.RequestException e)
{
    Console.WriteLine($"Refused: {e.responseCode} {e.responseBody}");
    return 1;
}
