// Stand-in for two outside servers, answered on this machine (127.0.0.1) over HTTP:
// ContentServer for the game's content server (BackendManager.BASE_URL: the manifest and the data files it lists),
// LegalServer for the publisher's legal service (LegalModule.LEGAL_URL: the list of legal links for a region).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace LocalServers
{
	public abstract class LocalServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();

		public string Url { get; private set; }

		protected LocalServer()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			listener.BeginGetContext(Serve, null);
		}

		void Serve(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(Serve, null);
			}
			catch (Exception)
			{
				return;
			}
			byte[] body = Answer(context.Request);
			context.Response.StatusCode = body == null ? 404 : 200;
			body = body ?? Encoding.UTF8.GetBytes("not found");
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		protected abstract byte[] Answer(HttpListenerRequest request);

		public void Dispose()
		{
			listener.Close();
		}
	}

	// Serves "manifest-*" as the manifest (columns csv, experiment, group, weight, link) of every file in the
	// data folder, each under the versioned name the game looks for: <name>-prodstaging-5-<yyyy-MM-ddTHH-mm-ss>.<ext>.
	public class ContentServer : LocalServer
	{
		readonly string dataFolder;

		public ContentServer(string dataFolder)
		{
			this.dataFolder = dataFolder;
		}

		static string VersionedName(string file)
		{
			return Path.GetFileNameWithoutExtension(file) + "-prodstaging-5-" + File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH-mm-ss") + Path.GetExtension(file);
		}

		protected override byte[] Answer(HttpListenerRequest request)
		{
			string name = Path.GetFileName(request.Url.AbsolutePath);
			string[] files = Directory.GetFiles(dataFolder);
			if (name.StartsWith("manifest-", StringComparison.Ordinal))
			{
				StringBuilder manifest = new StringBuilder("csv,experiment,group,weight,link\n");
				foreach (string file in files)
				{
					manifest.Append(Path.GetFileName(file)).Append(",,,,").Append(Url).Append(VersionedName(file)).Append('\n');
				}
				return Encoding.UTF8.GetBytes(manifest.ToString());
			}
			foreach (string file in files)
			{
				if (VersionedName(file) == name)
				{
					return File.ReadAllBytes(file);
				}
			}
			return null;
		}
	}

	// Answers ?t=<region> with [{"title": ..., "link": ...}] for the regions it knows, an empty list for others.
	public class LegalServer : LocalServer
	{
		static readonly string[] Titles = { "FAQ", "Privacy Policy", "Terms of Service", "Other Legal Notices" };
		readonly List<string> regions;

		public LegalServer(params string[] regions)
		{
			this.regions = new List<string>(regions);
		}

		public string LinkFor(string region, string title)
		{
			return Url + "legals/" + region + "/" + title.Split(' ')[0].ToLowerInvariant();
		}

		protected override byte[] Answer(HttpListenerRequest request)
		{
			string region = request.QueryString["t"];
			List<Dictionary<string, string>> links = new List<Dictionary<string, string>>();
			if (region != null && regions.Contains(region))
			{
				foreach (string title in Titles)
				{
					links.Add(new Dictionary<string, string> { { "title", title }, { "link", LinkFor(region, title) } });
				}
			}
			return JsonSerializer.SerializeToUtf8Bytes(links);
		}
	}
}
