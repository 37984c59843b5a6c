// Stand-in for the Unity engine: WWW, a real HTTP GET on a background task that completes on a later frame.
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

		// Stand-in only: the host may rewrite every requested URL (applied after CONTENT_SERVER_URL and LEGAL_SERVER_URL).
		public static Func<string, string> UrlRewrite;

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
				fetch.request = client.GetAsync(Rewrite(url));
			}
			catch (Exception e)
			{
				fetch.request = Task.FromException<HttpResponseMessage>(e);
			}
			fetch.Begin();
		}

		static string Rewrite(string url)
		{
			url = Redirect(url, ContentServerBase, "CONTENT_SERVER_URL");
			url = Redirect(url, LegalServerBase, "LEGAL_SERVER_URL");
			return UrlRewrite != null ? UrlRewrite(url) : url;
		}

		static string Redirect(string url, string serverBase, string setting)
		{
			string server = Environment.GetEnvironmentVariable(setting);
			if (!string.IsNullOrEmpty(server) && url != null && url.StartsWith(serverBase, StringComparison.Ordinal))
			{
				url = server.TrimEnd('/') + "/" + url.Substring(serverBase.Length);
			}
			return url;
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
