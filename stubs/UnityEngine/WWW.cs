// Stand-in for Unity's WWW / WWWForm: a real HTTP GET or form POST (file:// reads from disk), done on a
// worker thread; `yield return www` waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string name, string value) { fields.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	public class WWW : IDisposable
	{
		readonly ManualResetEvent finished = new ManualResetEvent(false);
		byte[] body = new byte[0];
		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		/// <summary>
		/// This stub reports only 0 until done and 1 after, while Unity reports fractional progress
		/// during the transfer.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public byte[] bytes { get { return body; } }
		public int bytesDownloaded { get { return body.Length; } }
		public string text { get { return new UTF8Encoding(false).GetString(body).TrimStart('\uFEFF'); } }

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			var post = form == null ? null : form.data;
			ThreadPool.QueueUserWorkItem(_ => Fetch(post));
		}

		void Fetch(byte[] post)
		{
			try
			{
				if (url.StartsWith("file://")) body = File.ReadAllBytes(url.Substring(7));
				else
				{
					var req = (HttpWebRequest)WebRequest.Create(url);
					req.Proxy = null;
					req.Timeout = 10000;
					if (post != null)
					{
						req.Method = "POST";
						req.ContentType = "application/x-www-form-urlencoded";
						using (var s = req.GetRequestStream()) s.Write(post, 0, post.Length);
					}
					try
					{
						using (var res = (HttpWebResponse)req.GetResponse()) body = Read(res);
					}
					catch (WebException e)
					{
						var res = e.Response as HttpWebResponse;
						if (res == null) throw;
						body = Read(res);
						error = (int)res.StatusCode + " " + res.StatusDescription;
					}
				}
			}
			catch (Exception e) { error = e.Message; }
			isDone = true;
			finished.Set();
		}

		static byte[] Read(HttpWebResponse res)
		{
			using (var s = res.GetResponseStream())
			using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
		}

		// フレームを進める側が通信の終わりを待つ（ゲーム時間は通信中に進まない）
		internal void Wait() { finished.WaitOne(15000); }

		public Texture2D texture
		{
			get { var t = new Texture2D(2, 2); t.LoadImage(body); return t; }
		}
		/// <summary>
		/// The clip holds no audio and only takes the URL as its name; Unity decodes the downloaded
		/// bytes.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip { name = url }; }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			return string.Concat(e.GetBytes(s).Select(b => char.IsLetterOrDigit((char)b) && b < 128 || "-_.".IndexOf((char)b) >= 0
				? ((char)b).ToString() : b == ' ' ? "+" : "%" + b.ToString("x2")));
		}

		/// <summary>
		/// Dispose does nothing here; Unity's WWW aborts an unfinished request and frees it.
		/// </summary>
		public void Dispose() { }
	}
}
