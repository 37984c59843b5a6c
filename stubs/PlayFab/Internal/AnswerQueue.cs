// Stand-in for the PlayFab SDK: the hidden object that answers each API call on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab.Internal
{
	internal class BackendError : Exception
	{
		public readonly PlayFabErrorCode Code;
		public readonly int HttpCode;

		public BackendError(PlayFabErrorCode code, string message, int httpCode = 400) : base(message)
		{
			Code = code;
			HttpCode = httpCode;
		}
	}

	internal class AnswerQueue : MonoBehaviour
	{
		private struct Pending
		{
			public int Frame;
			public Action Run;
		}

		private static readonly Queue<Pending> pending = new Queue<Pending>();
		private static AnswerQueue host;

		public static void Answer<TResult>(Func<TResult> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			EnsureHost();
			Action run = () => {
				TResult result;
				try
				{
					result = work();
				}
				catch (BackendError e)
				{
					if (errorCallback != null)
					{
						errorCallback(new PlayFabError { Error = e.Code, ErrorMessage = e.Message, HttpCode = e.HttpCode });
					}
					return;
				}
				if (resultCallback != null)
				{
					resultCallback(result);
				}
			};
			pending.Enqueue(new Pending { Frame = Time.frameCount, Run = run });
		}

		private static void EnsureHost()
		{
			if (host == null)
			{
				pending.Clear();
				Server.CurrentPlayFabId = null;
				GameObject go = new GameObject("PlayFabHttp");
				DontDestroyOnLoad(go);
				host = go.AddComponent<AnswerQueue>();
			}
		}

		private void Update()
		{
			while (pending.Count > 0 && pending.Peek().Frame < Time.frameCount)
			{
				Pending answer = pending.Dequeue();
				try
				{
					answer.Run();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
