// Stand-in for the Unity engine: WWW, a real HTTP GET on a background task that completes on a later frame, sent only where a
// setting points the game's server (CONTENT_SERVER_URL, LEGAL_SERVER_URL); any other URL fails at once.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		const string ContentServerBase = "http://content.example/config/";
		const string LegalServerBase = "https://social.publisher.example/";

		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly Fetch fetch;

		class Fetch : AsyncOperation
		{
			public Task<HttpResponseMessage> request;
			public Task<byte[]> body;
			public string error;
			public byte[] data = new byte[0];

			internal override bool Step()
			{
				if (body == null)
				{
					if (!Waited(request))
					{
						return false;
					}
					if (request.IsFaulted || request.IsCanceled)
					{
						error = Describe(request.Exception);
						return true;
					}
					HttpResponseMessage response = request.Result;
					if (!response.IsSuccessStatusCode)
					{
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					body = response.Content.ReadAsByteArrayAsync();
					return false;
				}
				if (!Waited(body))
				{
					return false;
				}
				if (body.IsFaulted || body.IsCanceled)
				{
					error = error ?? Describe(body.Exception);
				}
				else
				{
					data = body.Result;
				}
				return true;
			}

			// A frame lasts its time: a pending request is waited on for up to the frame's length, so timeouts counted in game time see the real one.
			static bool Waited(Task task)
			{
				return task.IsCompleted || ((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Max(0f, Time.deltaTime)));
			}

			static string Describe(AggregateException e)
			{
				Exception inner = e == null ? null : e.GetBaseException();
				return inner == null ? "Request timeout" : inner.Message;
			}
		}

		public WWW(string url)
		{
			fetch = new Fetch();
			try
			{
				string target = Redirect(url, ContentServerBase, "CONTENT_SERVER_URL") ?? Redirect(url, LegalServerBase, "LEGAL_SERVER_URL");
				if (target == null)
				{
					throw new HttpRequestException("no setting points " + url + " at a server");
				}
				fetch.request = client.GetAsync(target);
			}
			catch (Exception e)
			{
				fetch.request = Task.FromException<HttpResponseMessage>(e);
			}
			fetch.Begin();
		}

		// Where the setting points the URL: at the setting's address in place of the game's server, or as it is if it is at that address already.
		static string Redirect(string url, string serverBase, string setting)
		{
			string server = Environment.GetEnvironmentVariable(setting);
			if (string.IsNullOrEmpty(server) || url == null)
			{
				return null;
			}
			server = server.TrimEnd('/') + "/";
			if (url.StartsWith(serverBase, StringComparison.Ordinal))
			{
				return server + url.Substring(serverBase.Length);
			}
			return url.StartsWith(server, StringComparison.Ordinal) ? url : null;
		}

		public bool isDone
		{
			get { return fetch.isDone; }
		}

		public string error
		{
			get { return fetch.isDone ? fetch.error : null; }
		}

		public byte[] bytes
		{
			get { return fetch.isDone ? fetch.data : new byte[0]; }
		}

		public string text
		{
			get { return fetch.isDone ? Encoding.UTF8.GetString(fetch.data).TrimStart('\uFEFF') : ""; }
		}

		public override bool keepWaiting
		{
			get { return !fetch.isDone; }
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
