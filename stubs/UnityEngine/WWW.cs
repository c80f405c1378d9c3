// Stands in for the engine's WWW: a GET over HttpClient (or a file:// read) started at construction.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();
		readonly Task<byte[]> m_task;
		string m_error;

		public WWW(string url)
		{
			m_task = Fetch(url);
		}

		async Task<byte[]> Fetch(string url)
		{
			try
			{
				if (url.StartsWith("file://"))
					return await System.IO.File.ReadAllBytesAsync(new Uri(url).LocalPath).ConfigureAwait(false);
				using (HttpResponseMessage response = await s_client.GetAsync(url).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return body;
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
				return new byte[0];
			}
		}

		public bool isDone { get { return m_task.IsCompleted; } }

		// A coroutine waiting on this goes on in the frame after the fetch began, whatever the frame rate (within 10 s).
		internal bool WaitDone()
		{
			m_task.Wait(TimeSpan.FromSeconds(10));
			return isDone;
		}

		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_task.Result : new byte[0]; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				LoadImageIntoTexture(tex);
				return tex;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (tex != null)
				tex.LoadImage(bytes);
		}

		// A bundle downloads as a JSON object of asset name to the asset's fields.
		public AssetBundle assetBundle
		{
			get
			{
				try
				{
					JsonElement json = JsonDocument.Parse(bytes).RootElement;
					return json.ValueKind == JsonValueKind.Object ? new AssetBundle(json) : null;
				}
				catch (JsonException)
				{
					return null;
				}
			}
		}

		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}
