// Stand-in for the game's servers: the HTTP side, a small HTTP/1.1 listener on 127.0.0.1. The servers are not rebuilt.
// A plain TcpListener is used instead of HttpListener because the game sends its own Host headers, which
// HttpListener refuses unless it listens on every interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
	public class HttpRequest
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		public string Q(string key)
		{
			string v;
			return Query.TryGetValue(key, out v) ? v : null;
		}

		/// <summary>The body as form fields: multipart when it starts with a boundary line, else url-encoded
		/// (the game overrides Content-Type, so the body itself decides).</summary>
		public Dictionary<string, string> Form()
		{
			string text = Encoding.UTF8.GetString(Body);
			if (text.StartsWith("--"))
				return ParseMultipart(text);
			return ParseUrlEncoded(text);
		}

		public static Dictionary<string, string> ParseUrlEncoded(string s)
		{
			var result = new Dictionary<string, string>();
			foreach (string pair in s.Split('&'))
			{
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string k = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
				string v = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
				if (!result.ContainsKey(k)) result[k] = v;
			}
			return result;
		}

		static Dictionary<string, string> ParseMultipart(string text)
		{
			var result = new Dictionary<string, string>();
			string boundary = text.Substring(0, text.IndexOf("\r\n"));
			foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.RemoveEmptyEntries))
			{
				int headEnd = part.IndexOf("\r\n\r\n");
				if (headEnd < 0) continue;
				string head = part.Substring(0, headEnd);
				int n = head.IndexOf("name=\"");
				if (n < 0) continue;
				string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
				string value = part.Substring(headEnd + 4);
				if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
				if (!result.ContainsKey(name)) result[name] = value;
			}
			return result;
		}

		static string Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}

	public class HttpResponse
	{
		public int Status = 200;
		public string ContentType = "application/json; charset=utf-8";
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static HttpResponse Text(int status, string text, string contentType)
		{
			return new HttpResponse { Status = status, Body = Encoding.UTF8.GetBytes(text), ContentType = contentType };
		}
	}

	public abstract class HttpStandIn
	{
		TcpListener listener;
		Thread acceptThread;

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }

		/// <summary>Listens on 127.0.0.1 at the port given, or a free one for 0.</summary>
		public void Start(int port = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			TcpListener l = listener;
			acceptThread = new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "server stand-in" };
			acceptThread.Start();
		}

		public void Stop()
		{
			if (listener != null) listener.Stop();
			listener = null;
		}

		protected abstract HttpResponse Handle(HttpRequest request);

		void AcceptLoop(TcpListener l)
		{
			while (true)
			{
				TcpClient client;
				try { client = l.AcceptTcpClient(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(client));
			}
		}

		void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					client.ReceiveTimeout = 30000;
					NetworkStream stream = client.GetStream();
					HttpRequest request = Read(stream);
					if (request == null) return;
					HttpResponse response;
					try { response = Handle(request); }
					catch (Exception e) { response = HttpResponse.Text(500, e.Message, "text/plain"); }
					Write(stream, response);
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
		}

		static string ReadLine(Stream s)
		{
			var sb = new StringBuilder();
			int b;
			while ((b = s.ReadByte()) >= 0)
			{
				if (b == '\n') return sb.ToString().TrimEnd('\r');
				sb.Append((char)b);
			}
			return sb.Length > 0 ? sb.ToString() : null;
		}

		static byte[] ReadExactly(Stream s, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = s.Read(buffer, read, count - read);
				if (n <= 0) throw new IOException("connection closed in the body");
				read += n;
			}
			return buffer;
		}

		static HttpRequest Read(Stream s)
		{
			string requestLine = ReadLine(s);
			if (string.IsNullOrEmpty(requestLine)) return null;
			string[] parts = requestLine.Split(' ');
			var request = new HttpRequest { Method = parts[0] };
			string line;
			while (!string.IsNullOrEmpty(line = ReadLine(s)))
			{
				int colon = line.IndexOf(':');
				if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}

			string target = parts.Length > 1 ? parts[1] : "/";
			if (target.StartsWith("http://") || target.StartsWith("https://"))
			{
				int slash = target.IndexOf('/', target.IndexOf("//") + 2);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int q = target.IndexOf('?');
			request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
			if (q >= 0) request.Query = HttpRequest.ParseUrlEncoded(target.Substring(q + 1));

			string expect;
			if (request.Headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant().Contains("100-continue"))
			{
				byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				s.Write(cont, 0, cont.Length);
			}

			string length, encoding;
			if (request.Headers.TryGetValue("Transfer-Encoding", out encoding) && encoding.ToLowerInvariant().Contains("chunked"))
			{
				var body = new MemoryStream();
				while (true)
				{
					string sizeLine = ReadLine(s);
					int size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
					if (size == 0) { ReadLine(s); break; }
					byte[] chunk = ReadExactly(s, size);
					body.Write(chunk, 0, chunk.Length);
					ReadLine(s);
				}
				request.Body = body.ToArray();
			}
			else if (request.Headers.TryGetValue("Content-Length", out length))
			{
				request.Body = ReadExactly(s, int.Parse(length));
			}
			return request;
		}

		static void Write(Stream s, HttpResponse response)
		{
			var head = new StringBuilder();
			head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(response.Status < 400 ? "OK" : "Error").Append("\r\n");
			head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
			head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
			foreach (KeyValuePair<string, string> h in response.Headers)
				head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
			head.Append("Connection: close\r\n\r\n");
			byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
			s.Write(headBytes, 0, headBytes.Length);
			s.Write(response.Body, 0, response.Body.Length);
			s.Flush();
		}
	}
}
