// Stand-in for the game's server (spapp_gp): a plain HTTP server on a loopback port.
// Serves the config (download.php), the chip balance (chip_api_v3.php), the time (time.php, time_format.php)
// and the files under <dataRoot>/spapp_gp/, with <name>.zip made on the fly from the folder <name>.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class GameServer
{
	const string Root = "/spapp_gp/";

	HttpListener listener;
	string fileRoot;
	Dictionary<string, int> chips = new Dictionary<string, int>();

	public string Url { get; private set; }

	// 端末がアプリを離れていた時間を試すため、時計を進められる（秒）
	public long clockOffset;
	/// <summary>
	/// time.php and time_format.php report UTC now shifted by clockOffset seconds, which Program's
	/// resume command adds to, while a real time service reports the actual current time.
	/// </summary>
	DateTimeOffset Now { get { return DateTimeOffset.UtcNow.AddSeconds(clockOffset); } }

	public static GameServer Start(int port, string dataRoot)
	{
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		var server = new GameServer();
		server.fileRoot = Path.Combine(Path.GetFullPath(dataRoot), "spapp_gp");
		server.Url = "http://127.0.0.1:" + port + "/spapp_gp";
		server.listener = new HttpListener();
		server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.listener.Start();
		var thread = new Thread(server.Loop);
		thread.IsBackground = true;
		thread.Start();
		return server;
	}

	public void Stop()
	{
		listener.Close();
	}

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 0;
		string dataRoot = args.Length > 1 ? args[1] : "data";
		GameServer server = Start(port, dataRoot);
		Console.WriteLine(server.Url);
		if (Console.ReadLine() == null)
		{
			Thread.Sleep(Timeout.Infinite);
		}
		server.Stop();
	}

	void Loop()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return; // Stop() で閉じた
			}
			try
			{
				Handle(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("GameServer: " + e.Message);
				try { context.Response.Abort(); } catch (Exception) { }
			}
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerRequest req = context.Request;
		string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
		if (!path.StartsWith(Root))
		{
			Answer(context, 404, null, null);
			return;
		}
		path = path.Substring(Root.Length);

		if (req.HttpMethod == "POST")
		{
			Dictionary<string, string> form = ReadForm(req);
			if (path == "download.php")
			{
				string name = Field(form, "filename");
				if (name == string.Empty || name.Contains("/") || name.Contains("\\") || name.Contains(".."))
				{
					Answer(context, 404, null, null);
				}
				else
				{
					AnswerFile(context, name);
				}
			}
			else if (path.EndsWith("/chip_api_v3.php"))
			{
				AnswerText(context, Chip(Field(form, "uid"), Field(form, "dc")));
			}
			else
			{
				Answer(context, 404, null, null);
			}
		}
		else if (req.HttpMethod == "GET")
		{
			if (path == "time.php")
			{
				AnswerText(context, Now.ToUnixTimeSeconds().ToString());
			}
			else if (path == "time_format.php")
			{
				AnswerText(context, Now.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
			}
			else
			{
				AnswerFile(context, path);
			}
		}
		else
		{
			Answer(context, 404, null, null);
		}
	}

	// status|chips|granted|time
	string Chip(string uid, string dc)
	{
		int delta;
		int.TryParse(dc, out delta);
		int balance;
		chips.TryGetValue(uid, out balance);
		int status = 0;
		if (balance + delta >= 0)
		{
			balance += delta;
			chips[uid] = balance;
			status = 1;
		}
		return status + "|" + balance + "|0|" + Now.ToUnixTimeSeconds();
	}

	void AnswerFile(HttpListenerContext context, string relPath)
	{
		foreach (string part in relPath.Split('/'))
		{
			if (part == "..")
			{
				Answer(context, 404, null, null);
				return;
			}
		}
		string file = Path.Combine(fileRoot, relPath.Replace('/', Path.DirectorySeparatorChar));
		if (File.Exists(file))
		{
			Answer(context, 200, ContentType(file), File.ReadAllBytes(file));
		}
		else if (file.EndsWith(".zip") && Directory.Exists(file.Substring(0, file.Length - 4)))
		{
			Answer(context, 200, "application/zip", Zip(file.Substring(0, file.Length - 4)));
		}
		else
		{
			Answer(context, 404, null, null);
		}
	}

	// エントリ名はフォルダからの相対パス (se/touch.wav ではなく touch.wav)
	static byte[] Zip(string dir)
	{
		string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
		Array.Sort(files, StringComparer.Ordinal);
		using (var ms = new MemoryStream())
		{
			using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			{
				foreach (string f in files)
				{
					string entryName = f.Substring(dir.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
					using (Stream entry = zip.CreateEntry(entryName).Open())
					{
						byte[] bytes = File.ReadAllBytes(f);
						entry.Write(bytes, 0, bytes.Length);
					}
				}
			}
			return ms.ToArray();
		}
	}

	static string ContentType(string file)
	{
		switch (Path.GetExtension(file).ToLowerInvariant())
		{
			case ".txt": return "text/plain; charset=utf-8";
			case ".html": return "text/html; charset=utf-8";
			case ".png": return "image/png";
			case ".wav": return "audio/wav";
			case ".zip": return "application/zip";
			default: return "application/octet-stream";
		}
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest req)
	{
		var form = new Dictionary<string, string>();
		string body;
		using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
		{
			body = reader.ReadToEnd();
		}
		foreach (string pair in body.Split('&'))
		{
			if (pair == string.Empty) continue;
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}

	static string Field(Dictionary<string, string> form, string key)
	{
		string value;
		return form.TryGetValue(key, out value) ? value : string.Empty;
	}

	static void AnswerText(HttpListenerContext context, string text)
	{
		Answer(context, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
	}

	static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
	{
		HttpListenerResponse res = context.Response;
		res.StatusCode = status;
		if (body == null)
		{
			body = Encoding.UTF8.GetBytes(status == 404 ? "Not Found" : string.Empty);
			contentType = "text/plain; charset=utf-8";
		}
		res.ContentType = contentType;
		res.ContentLength64 = body.Length;
		res.OutputStream.Write(body, 0, body.Length);
		res.Close();
	}
}
