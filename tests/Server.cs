using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

// The stand-in game server, started beside the tests on a free port; the game reaches it through http_proxy,
// which is set before anything in this process makes a request. Stopped, the game is offline.
static class Server
{
    /// <summary>
    /// The server process is shared by every test class; a test that needs it online or offline
    /// calls Start or Stop itself instead of relying on the test before.
    /// </summary>
    static Process s_process;
    public static readonly int Port = FreePort();

    /// <summary>
    /// Runs when the module loads, before any test code, so the game's first request already goes
    /// through the proxy.
    /// </summary>
    [ModuleInitializer]
    internal static void SetProxy()
    {
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free port. The listener is stopped at once so the server
        // process can bind that port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public static void Start()
    {
        if (s_process != null)
            return;
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + "\" " + Port)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        s_process = Process.Start(info);
        // Blocks until the server prints its first line, so no request is made before it is
        // listening.
        s_process.StandardOutput.ReadLine();   // "GameServer listening on ..."
        AppDomain.CurrentDomain.ProcessExit += delegate { Stop(); };
    }

    public static void Stop()
    {
        if (s_process == null)
            return;
        // Closing standard input tells the server to stop. After at most 5 s the handle is dropped
        // whether or not the process exited, and a later Start launches a new one.
        s_process.StandardInput.Close();
        s_process.WaitForExit(5000);
        s_process = null;
    }

    // An admin request (gift, log) straight to the server.
    public static string Get(string path)
    {
        // The proxy is bypassed so the admin path reaches the server as a plain request.
        using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            return client.GetStringAsync("http://127.0.0.1:" + Port + path).Result;
    }
}
