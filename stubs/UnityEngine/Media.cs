// Stand-in for Unity's renderer, audio, camera and 2D physics: plain. Textures know their size and encode as
// blank PNGs, audio sources log what they play, the camera maps screen to world, raycasts hit box colliders.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { ARGB32, RGB24 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }
		public FilterMode filterMode;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		// PNG のヘッダから大きさだけ読む
		public bool LoadImage(byte[] data)
		{
			// Only the PNG signature and the IHDR width and height, read big-endian at bytes 16
			// and 20, are taken, so JPG data returns false and no pixels are decoded; Unity's
			// LoadImage also accepts JPG and decodes the pixels.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = BigEndian(data, 16);
			height = BigEndian(data, 20);
			return true;
		}
		static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }

		/// <summary>
		/// Both do nothing here, so the texture stays blank, while in Unity ReadPixels copies
		/// pixels from the screen or render target and Apply uploads the changes.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// その大きさの空（透明）の PNG
		public byte[] EncodeToPNG()
		{
			var raw = new byte[height * (width * 4 + 1)];
			var z = new MemoryStream();
			using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
			uint a = 1, b = 0;
			foreach (var x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
			var idat = new byte[] { 0x78, 0x9C }.Concat(z.ToArray()).Concat(Be((b << 16) | a)).ToArray();
			var ihdr = Be((uint)width).Concat(Be((uint)height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray();
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", idat); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static byte[] Be(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (var x in body)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(Be((uint)data.Length), 0, 4);
			s.Write(body, 0, body.Length);
			s.Write(Be(~crc), 0, 4);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// Create ignores pivot and pixelsPerUnit, so this size is in pixels, while Unity gives
		/// sprite bounds in world units, with the rect size divided by pixelsPerUnit.
		/// </summary>
		public Bounds bounds { get { return new Bounds { size = new Vector3(rect.width, rect.height, 0) }; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect };
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
		{
			return Create(texture, rect, pivot, pixelsPerUnit);
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop, mute;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		// 空の音なので、ループしない音はすぐに鳴り終わる
		public void Play()
		{
			Debug.Log("AudioSource.Play: " + (clip == null ? "(none)" : clip.name) + (loop ? " (loop)" : string.Empty));
			isPlaying = loop && clip != null;
		}
		public void Stop() { isPlaying = false; }
	}

	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = Screen.height / 2f;

		public static Camera main
		{
			get
			{
				var go = GameObject.FindGameObjectWithTag("MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		float Scale { get { return orthographicSize * 2f / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * Scale, c.y + (p.y - Screen.height / 2f) * Scale, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / Scale + Screen.width / 2f, (p.y - c.y) / Scale + Screen.height / 2f, p.z - c.z);
		}
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(p), new Vector3(0, 0, 1)); }
	}

	public class Collider2D : Behaviour { }

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		public Vector2 offset;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		// 2D の光線：点を含む箱のコライダーすべてに当たる
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
		{
			// Direction and distance are ignored, so only enabled box colliders that contain the
			// origin are hit; Unity casts the ray along the direction, up to the distance.
			return Object.FindObjectsOfType<BoxCollider2D>().Where(b => b.enabled && Contains(b, origin))
				.Select(b => new RaycastHit2D { collider = b }).ToArray();
		}
		static bool Contains(BoxCollider2D b, Vector2 p)
		{
			var c = b.transform.position;
			return Math.Abs(p.x - c.x - b.offset.x) <= b.size.x / 2 && Math.Abs(p.y - c.y - b.offset.y) <= b.size.y / 2;
		}
	}

	// Unity の Android への橋渡し：呼び出しを記録するだけ
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Debug.Log("AndroidJavaObject: new " + className + "(" + string.Join(", ", args) + ")");
		}

		public void Call(string method, params object[] args) { Log(method, args); }
		public T Call<T>(string method, params object[] args) { Log(method, args); return Answer<T>(); }
		public T CallStatic<T>(string method, params object[] args) { Log(method, args); return Answer<T>(); }
		public T GetStatic<T>(string field) { Log(field, new object[0]); return Answer<T>(); }
		public void Dispose() { }

		void Log(string method, object[] args)
		{
			Debug.Log("AndroidJavaObject: " + className + "." + method + "(" + string.Join(", ", args) + ")");
		}
		T Answer<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className);
			if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
			return default(T);
		}
		public override string ToString() { return className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
