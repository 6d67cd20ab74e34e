using System;
using System.Net;
using System.Net.Sockets;
using TelemetryServer;

/// <summary>
/// Starts the telemetry server's stand-in on a free loopback port with its shipped settings, changed
/// as a test asks, and points TELEMETRY_URL at it.
/// </summary>
public static class Telemetry
{
    public static Server Start(Action<Settings> change = null)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Settings settings = Settings.Load();
        settings.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        change?.Invoke(settings);
        Server server = new Server(settings);
        server.Start();
        Environment.SetEnvironmentVariable("TELEMETRY_URL", "http://127.0.0.1:" + settings.Port);
        return server;
    }
}
