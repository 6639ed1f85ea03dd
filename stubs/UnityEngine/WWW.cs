// Stand-in for the Unity engine (WWW): a real HTTP request, made synchronously when the WWW is created.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// Requests give up after 10 seconds, and the error then holds the exception's message;
		/// Unity's WWW has no such timeout.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		byte[] data = new byte[0];
		string err;
		Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		bool disposed;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			// Every request goes to GAME_SERVER, keeping path and query; without it there is no network.
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server)) {
				err = "Cannot resolve destination host";
				return;
			}
			try {
				string target = server.TrimEnd('/') + new Uri(url).PathAndQuery;
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (requestHeaders != null) {
					foreach (KeyValuePair<string, string> h in requestHeaders) {
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						} else {
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (HttpResponseMessage response = client.Send(request)) {
					data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					int code = (int)response.StatusCode;
					headers["STATUS"] = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
					foreach (var h in response.Headers) headers[h.Key] = string.Join(", ", h.Value);
					foreach (var h in response.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
					if (code >= 400) err = code + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				err = e.Message;
			}
		}

		public override bool keepWaiting { get { return !isDone; } }
		/// <summary>
		/// True from construction on, because the constructor has already waited for the whole
		/// response; in Unity isDone stays false until the download ends, so a yield on this object
		/// never waits here.
		/// </summary>
		public bool isDone { get { return true; } }
		public string error { get { return Live(err); } }
		public string text { get { return Encoding.UTF8.GetString(Live(data)); } }
		public Dictionary<string, string> responseHeaders { get { return Live(headers); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(8, 8);
				t.LoadImage(Live(data));
				return t;
			}
		}

		// After Dispose the results are gone: reading them throws, as Unity's does.
		public void Dispose() { disposed = true; }

		T Live<T>(T value)
		{
			if (disposed) throw new ObjectDisposedException("WWW");
			return value;
		}

		// '+' means a space, as in Unity.
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}
}
