// The shared part of the server stand-ins: their state kept as JSON in a file and an HttpListener on 127.0.0.1
// whose requests are handled on pool threads.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace Stubs.Servers
{
	public abstract class JsonServer
	{
		protected static readonly JsonSerializerOptions s_json = new JsonSerializerOptions
		{
			IncludeFields = true,
			WriteIndented = true,
			PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
		};

		protected readonly object m_lock = new object();
		private HttpListener m_listener;
		private Thread m_thread;
		protected string m_stateFile;
		protected string m_savedText;

		public string BaseUrl { get; private set; }

		public void Start(string stateFile, int port = 0)
		{
			m_stateFile = stateFile;
			Load(File.Exists(stateFile) ? File.ReadAllText(stateFile) : null);
			Save();
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			BaseUrl = "http://127.0.0.1:" + port;
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(BaseUrl + "/");
			m_listener.Start();
			m_thread = new Thread(Serve) { IsBackground = true, Name = GetType().Name };
			m_thread.Start();
		}

		public void Stop()
		{
			if (m_listener == null)
			{
				return;
			}
			m_listener.Close();
			m_thread.Join(2000);
			m_listener = null;
		}

		// Sets the state from the text of the state file, or to the default state for null.
		protected abstract void Load(string text);

		// The state that Save writes.
		protected abstract object State { get; }

		protected abstract void Handle(HttpListenerContext context);

		protected void Save()
		{
			string text = JsonSerializer.Serialize(State, s_json);
			if (text != m_savedText)
			{
				File.WriteAllText(m_stateFile + ".tmp", text);
				File.Move(m_stateFile + ".tmp", m_stateFile, true);
				m_savedText = text;
			}
		}

		// Writes the answer; a client gone meanwhile is ignored.
		protected static void Respond(HttpListenerContext context, int status, string type, byte[] bytes)
		{
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = type;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}
	}
}
