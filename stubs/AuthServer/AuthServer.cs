// Stand-in for the game's sign-in backend, which can't be had here. It answers the sign-in routes
// that HttpAuthenticationClient calls with a token of its own, and plays the game's backend on any
// other path, where it lets through only the tokens it issued.
// Run: dotnet run --project stubs/AuthServer [prefix, default http://127.0.0.1:5080/] [token lifetime in minutes, default 60]
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public class AuthServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly TimeSpan tokenLifetime;
    private readonly ConcurrentDictionary<string, string> identityByToken = new ConcurrentDictionary<string, string>();

    public AuthServer(string prefix, TimeSpan tokenLifetime)
    {
        this.tokenLifetime = tokenLifetime;
        listener.Prefixes.Add(prefix);
    }

    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        var minutes = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 60;
        using (var server = new AuthServer(prefix, TimeSpan.FromMinutes(minutes)))
        {
            server.Start();
            Console.WriteLine($"Sign-in backend stand-in listening on {prefix}");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Start()
    {
        listener.Start();
        Task.Run(Serve);
    }

    public void Dispose()
    {
        listener.Close();
    }

    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var query = request.QueryString;
        var path = request.Url.AbsolutePath;
        const string oculusRoute = "/oculus/generate-user-token/";
        switch (path)
        {
            case "/welrinor/generate-user-token":
                IssueToken(context, BasicUserName(request.Headers["Authorization"]), null);
                break;
            case "/steam/generate-user-token":
                IssueToken(context, HexText(query["ticket"]), null);
                break;
            case "/pico/generate-user-token":
                IssueToken(context, string.IsNullOrEmpty(query["access_token"]) ? null : query["userid"], query["displayname"]);
                break;
            case "/viveport/generate-user-token":
                IssueToken(context, string.IsNullOrEmpty(query["user_token"]) ? null : query["user_token"], null);
                break;
            case var _ when path.StartsWith(oculusRoute):
                IssueToken(context, string.IsNullOrEmpty(query["nonce"]) ? null : path.Substring(oculusRoute.Length), null);
                break;
            default:
                var token = request.Headers["Authorization"];
                if (token == null || !identityByToken.TryGetValue(token, out var identity))
                {
                    Reply(context, 401, "Not signed in");
                    break;
                }
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    Reply(context, 200, $"{request.HttpMethod} {path} {identity} {reader.ReadToEnd()}");
                }
                break;
        }
    }

    /// <summary>
    /// Answers 401 when the route gave no identity.
    /// </summary>
    private void IssueToken(HttpListenerContext context, string identity, string displayName)
    {
        if (identity == null)
        {
            Reply(context, 401, "Sign-in refused");
            return;
        }
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        identityByToken[token] = identity;
        Reply(context, 200, JsonSerializer.Serialize(new
        {
            token,
            valid_until = DateTime.UtcNow.Add(tokenLifetime).ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture),
            user_data = new { user_identity = identity, display_name = displayName ?? identity },
            tracking_id = Guid.NewGuid().ToString()
        }));
    }

    /// <summary>
    /// The user name of a Basic "username:password" header in ISO-8859-1; null when the header is
    /// missing or malformed, or either part is empty.
    /// </summary>
    private static string BasicUserName(string header)
    {
        const string scheme = "Basic ";
        if (header == null || !header.StartsWith(scheme))
        {
            return null;
        }
        try
        {
            var pair = Encoding.Latin1.GetString(Convert.FromBase64String(header.Substring(scheme.Length)));
            var colon = pair.IndexOf(':');
            return colon > 0 && colon < pair.Length - 1 ? pair.Substring(0, colon) : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// The ticket's hex decoded as UTF-8 text; null when it is empty or not hex.
    /// </summary>
    private static string HexText(string ticket)
    {
        if (string.IsNullOrEmpty(ticket))
        {
            return null;
        }
        try
        {
            return Encoding.UTF8.GetString(Convert.FromHexString(ticket));
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static void Reply(HttpListenerContext context, int status, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
