// Stand-in of the game's room server: chat rooms, user list and settings, served over plain HTTP on this machine only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class RoomServer
{
	class User { public int Id; public string Name, Status; }
	class Msg { public int Id; public string From, Text; }

	TcpListener listener;
	readonly object gate = new object();
	readonly List<User> users = new List<User>();
	readonly List<Msg> msgs = new List<Msg>();
	// User 1 ("00001") is the game's own name check (ajx_user 1, then logout.php?name=00001): players start at 2.
	int nextUser = 2, nextMsg = 1;

	public int Port { get; private set; }

	public static RoomServer Start(int port)
	{
		var s = new RoomServer();
		s.listener = new TcpListener(IPAddress.Loopback, port);
		s.listener.Start();
		s.Port = ((IPEndPoint)s.listener.LocalEndpoint).Port;
		Task.Run(s.AcceptLoop);
		return s;
	}

	public void Stop() { listener.Stop(); }

	async Task AcceptLoop()
	{
		while (true)
		{
			TcpClient c;
			try { c = await listener.AcceptTcpClientAsync(); }
			catch { return; }
			_ = Task.Run(() => Handle(c));
		}
	}

	void Handle(TcpClient c)
	{
		using (c)
		{
			try
			{
				var ns = c.GetStream();
				ns.ReadTimeout = 10000;
				var buf = new List<byte>();
				int end = -1;
				while (end < 0)
				{
					int b = ns.ReadByte();
					if (b < 0) return;
					buf.Add((byte)b);
					int n = buf.Count;
					if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n') end = n;
				}
				var lines = Encoding.ASCII.GetString(buf.ToArray()).Split("\r\n");
				var first = lines[0].Split(' ');
				if (first.Length < 2) return;
				string method = first[0], target = first[1];
				int len = 0;
				foreach (var h in lines.Skip(1))
					if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) int.TryParse(h.Substring(15).Trim(), out len);
				var body = new byte[len];
				for (int got = 0; got < len; )
				{
					int r = ns.Read(body, got, len - got);
					if (r <= 0) break;
					got += r;
				}
				int q = target.IndexOf('?');
				string path = q < 0 ? target : target.Substring(0, q);
				var p = new Dictionary<string, string>();
				if (q >= 0) Parse(target.Substring(q + 1), p);
				if (method == "POST") Parse(Encoding.UTF8.GetString(body), p);
				string file = path.Substring(path.LastIndexOf('/') + 1);
				string ps = string.Join(" ", p.Select(kv => kv.Key + "=" + kv.Value));
				if (ps.Length > 80) ps = ps.Substring(0, 80) + "...";
				Console.WriteLine(method + " " + file + " " + ps);
				Console.Out.Flush();
				int code = 200;
				string text = Route(file, p, ((IPEndPoint)c.Client.RemoteEndPoint).Address.ToString());
				if (text == null) { code = 404; text = "not found"; }
				var data = Encoding.UTF8.GetBytes(text);
				var head = "HTTP/1.1 " + code + (code == 200 ? " OK" : " Not Found") + "\r\nContent-Type: text/plain\r\nContent-Length: "
					+ data.Length + "\r\nConnection: close\r\n\r\n";
				ns.Write(Encoding.ASCII.GetBytes(head));
				ns.Write(data);
				ns.Flush();
			}
			catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
	}

	static void Parse(string s, Dictionary<string, string> p)
	{
		foreach (var part in s.Split('&'))
		{
			if (part.Length == 0) continue;
			int e = part.IndexOf('=');
			string k = e < 0 ? part : part.Substring(0, e), v = e < 0 ? "" : part.Substring(e + 1);
			p[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(v);
		}
	}

	static void Split(string full, out string status, out string name)
	{
		int h = full.IndexOf('#');
		status = h < 0 ? "" : full.Substring(0, h);
		name = full.Substring(h + 1);
	}

	static string Get(Dictionary<string, string> p, string k) { return p.TryGetValue(k, out var v) ? v : ""; }

	string Route(string file, Dictionary<string, string> p, string remote)
	{
		lock (gate)
		{
			switch (file)
			{
				case "aroom.php":
				{
					string full = Get(p, "ajx_name");
					if (int.TryParse(Get(p, "ajx_user"), out int uid))
					{
						var u = users.FirstOrDefault(x => x.Id == uid);
						if (u != null) { Split(full, out u.Status, out u.Name); }
					}
					string line = Get(p, "ajx_line");
					if (line.Length > 0) msgs.Add(new Msg { Id = nextMsg++, From = full, Text = line });
					int.TryParse(Get(p, "ajx_last"), out int last);
					int lastId = msgs.Count == 0 ? 0 : msgs[msgs.Count - 1].Id;
					return lastId + "^" + string.Join("|", msgs.Where(m => m.Id > last).Select(m => m.Id + "*" + m.From + "*" + m.Text))
						+ "^" + string.Join("|", users.Select(u => u.Status + "#" + u.Name + "*"));
				}
				case "blab.php":
				{
					Split(Get(p, "blab_name"), out string status, out string name);
					if (users.Any(u => u.Name == name)) return "taken";
					var nu = new User { Id = nextUser++, Name = name, Status = status };
					users.Add(nu);
					return "<html>\n<head>\n<title>room</title>\n</head>\n<body>\n<p>welcome " + name + "</p>\n<script>\najx_user=parseInt('"
						+ nu.Id + "');\n</script>\n</body>\n</html>\n";
				}
				case "logout.php":
					if (int.TryParse(Get(p, "name"), out int id)) users.RemoveAll(u => u.Id == id);
					return "ok";
				case "MyIP.php":
					return remote;
				case "servers.txt":
					return "127.0.0.1\n23466\n127.0.0.1\n50005\n127.0.0.1\n10746\n127.0.0.1\n10735\n";
			}
			return null;
		}
	}
}

static class Program
{
	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
		var s = RoomServer.Start(port);
		Console.WriteLine("room server on 127.0.0.1:" + s.Port);
		Thread.Sleep(Timeout.Infinite);
	}
}
