// The server stand-in, started for a test on a free port of this machine.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

public sealed class BackendServer : IDisposable
{
	readonly Process server;
	public readonly string Url;

	public BackendServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port;
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameBackend.dll") + "\" " + port)
		{
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		server = Process.Start(start);
		string line;
		while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
		{
		}
		// Its later output is read so the server never blocks on a full pipe.
		server.StandardOutput.ReadToEndAsync();
	}

	public void Dispose()
	{
		server.Kill();
		server.Dispose();
	}
}
