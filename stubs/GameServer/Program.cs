// Stand-in for the game's web servers: plain HTTP/1.1 on 127.0.0.1, one request per connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public static class Program
{
	public static int Main(string[] args)
	{
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SWIPEY_SERVER_PORT");
		int port = string.IsNullOrEmpty(setting) ? 8765 : int.Parse(setting);

		Backend backend = new Backend(Path.Combine(AppContext.BaseDirectory, "data"));
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("GameServer listening on 127.0.0.1:" + port);

		ManualResetEvent stop = new ManualResetEvent(false);
		Thread input = new Thread(delegate() {
			while (Console.In.ReadLine() != null) { }
			stop.Set();
		});
		input.IsBackground = true;
		input.Start();
		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
		using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, delegate(PosixSignalContext c) { c.Cancel = true; stop.Set(); });

		Thread accept = new Thread(delegate() {
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(delegate { Serve(client, backend); });
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		});
		accept.IsBackground = true;
		accept.Start();

		stop.WaitOne();
		listener.Stop();
		return 0;
	}

	static void Serve(TcpClient client, Backend backend)
	{
		using (client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 5000;
				string[] requestLine = ReadLine(stream).Split(' ');
				string host = null;
				int length = 0;
				string line;
				while ((line = ReadLine(stream)) != string.Empty)
				{
					int colon = line.IndexOf(':');
					if (colon < 0)
						continue;
					string name = line.Substring(0, colon).Trim().ToLowerInvariant();
					string value = line.Substring(colon + 1).Trim();
					if (name == "host")
						host = value;
					else if (name == "content-length")
						length = int.Parse(value);
				}
				byte[] body = new byte[length];
				for (int read = 0; read < length; )
				{
					int n = stream.Read(body, read, length - read);
					if (n <= 0)
						break;
					read += n;
				}

				string target = requestLine.Length > 1 ? requestLine[1] : "/";
				string url = target.StartsWith("http://") || target.StartsWith("https://") ? target : "http://" + host + target;
				Backend.Answer answer = backend.Handle(requestLine[0], url);

				string head = "HTTP/1.1 200 OK\r\nContent-Type: " + answer.Type + "\r\nContent-Length: " + answer.Body.Length + "\r\nConnection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(answer.Body, 0, answer.Body.Length);
				client.Client.Shutdown(SocketShutdown.Send);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e.Message);
			}
		}
	}

	static string ReadLine(Stream stream)
	{
		StringBuilder line = new StringBuilder();
		int b;
		while ((b = stream.ReadByte()) >= 0 && b != '\n')
		{
			if (b != '\r')
				line.Append((char)b);
		}
		if (b < 0 && line.Length == 0)
			throw new IOException("connection closed");
		return line.ToString();
	}
}
