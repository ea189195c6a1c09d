// Stand-in for the Unity engine's WWW: file:// read at once, http:// through HttpClient (GET, or
// POST when post data is given); text, bytes, texture, error, progress and response headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's WWW: a local path is read at once in the constructor, any other URL is
	/// fetched on a background task that sets done last, and a count of unanswered requests is
	/// kept.
	/// </summary>
	public class AssetBundle : Object
	{
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class WWW : IDisposable
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

		private volatile bool done;
		private byte[] data;
		private string failure;
		private Dictionary<string, string> headers = new Dictionary<string, string>();

		public string url { get; private set; }

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			this.url = url;
			// A rooted local path is read as a file too: on the device the streaming assets path
			// is already a URI, and the scripts use it as one.
			if(url.StartsWith("file://") || Path.IsPathRooted(url))
			{
				string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring("file://".Length)) : url;
				if(File.Exists(path)) data = File.ReadAllBytes(path);
				else failure = "Couldn't open file " + path;
				done = true;
				return;
			}
			System.Threading.Interlocked.Increment(ref inFlight);
			Task.Run(async () =>
			{
				try { await Fetch(postData, requestHeaders); }
				finally { System.Threading.Interlocked.Decrement(ref inFlight); }
			});
		}

		private static int inFlight;

		/// <summary>Network requests not answered yet (a headless run can wait for them).</summary>
		public static int InFlight { get { return inFlight; } }

		private async Task Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if(postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if(requestHeaders != null)
				{
					foreach(KeyValuePair<string, string> h in requestHeaders)
					{
						if(!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using(HttpResponseMessage response = await client.SendAsync(request))
				{
					Dictionary<string, string> got = new Dictionary<string, string>();
					got["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach(KeyValuePair<string, IEnumerable<string>> h in response.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					foreach(KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) got[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					headers = got;
					data = await response.Content.ReadAsByteArrayAsync();
					if(!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch(Exception e)
			{
				failure = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps from 0 to 1 when done, with none of the values between that Unity reports.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public int size { get { return bytes.Length; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return headers; } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public Texture2D textureNonReadable { get { return texture; } }

		/// <summary>
		/// A new empty bundle on each read, whatever was downloaded.
		/// </summary>
		public AssetBundle assetBundle { get { return new AssetBundle(); } }

		/// <summary>
		/// Does nothing: a request still running is not aborted, unlike in Unity.
		/// </summary>
		public void Dispose() { }
	}
}
