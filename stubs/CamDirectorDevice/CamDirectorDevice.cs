// Stand-in for the camera director unit: a small HTTP server on this machine's loopback that holds a mode,
// a scenario, a preset, a camera and the tokens it has issued, and answers the routes the library uses.
// Start it with: dotnet run --project stubs/CamDirectorDevice -- <port> <username> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// A loopback HTTP server that issues a fresh token for each matching login and keeps every token
/// it has issued. Each later call needs a known Bearer token (401 otherwise) and changes one held
/// value, or gets 404. Failures inside Handle come back as 400. The JSON reply has message, body
/// and error_code, with -1 on success.
/// </summary>
public sealed class CamDirectorDevice
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly HashSet<string> _tokens = new HashSet<string>();
    private readonly string _username;
    private readonly string _password;

    public CamDirectorDevice(int port, string username, string password)
    {
        Port = port;
        _username = username;
        _password = password;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public int Port { get; }
    public string Mode { get; private set; }
    public string Scenario { get; private set; }
    public string Preset { get; private set; }
    public string Camera { get; private set; }
    public int TokensIssued => _tokens.Count;

    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: CamDirectorDevice <port> <username> <password>");
            return 1;
        }

        var device = new CamDirectorDevice(int.Parse(args[0]), args[1], args[2]);
        device.Start();
        Console.WriteLine($"Camera director stand-in on http://127.0.0.1:{device.Port}/ - Enter or Ctrl+C stops it");
        if (Console.ReadLine() == null)
            Thread.Sleep(Timeout.Infinite);
        device.Stop();
        return 0;
    }

    public void Start()
    {
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() => _listener.Close();

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception) // the listener was stopped
            {
                return;
            }

            int code;
            string body;
            try
            {
                (code, body) = Handle(context.Request);
            }
            catch (Exception e)
            {
                (code, body) = (400, Reply(e.Message, null, 1));
            }

            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {code}; " +
                              $"mode {Mode}, scenario {Scenario}, preset {Preset}, camera {Camera}");
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body ?? ""));
            context.Response.Close();
        }
    }

    private (int, string) Handle(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        if (path == "/api/manager/auth")
        {
            var credentials = JsonSerializer.Deserialize<Dictionary<string, string>>(new StreamReader(request.InputStream).ReadToEnd());
            if (credentials.GetValueOrDefault("username") != _username || credentials.GetValueOrDefault("password") != _password)
                return (200, Reply("Invalid username or password", null, 1));
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return (200, Reply("Authenticated", new { token, lifetime = 3600 }, -1));
        }

        string authorization = request.Headers["Authorization"] ?? "";
        // Substring(7) skips the seven characters of "Bearer " (six letters and the space), so
        // only the token itself is looked up.
        if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
            return (401, Reply("Unauthorized", null, 1));

        if (path == "/api/on")
            Mode = "live";
        else if (path == "/api/off")
            Mode = "edit";
        else if (path.StartsWith("/api/switch/scenario/"))
            Scenario = Name(path);
        else if (path.StartsWith("/api/switch/preset/"))
            Preset = Name(path);
        else if (path.StartsWith("/api/switch/camera/"))
            Camera = Name(path);
        else
            return (404, Reply("Not found", null, 1));
        return (200, Reply("OK", null, -1));
    }

    private static string Name(string path) => Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));

    private static string Reply(string message, object body, int errorCode) =>
        JsonSerializer.Serialize(new { message, body, error_code = errorCode });
}
