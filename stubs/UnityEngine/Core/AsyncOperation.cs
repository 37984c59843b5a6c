// Stand-in for the Unity engine: AsyncOperation, ResourceRequest and asset bundles.
using System;
using System.IO;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool done;
		Action<AsyncOperation> completedHandlers;

		internal float progressValue;

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get { return done ? 1f : progressValue; }
		}

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (done)
				{
					value(this);
				}
				else
				{
					completedHandlers += value;
				}
			}
			remove { completedHandlers -= value; }
		}

		internal void Begin()
		{
			EngineLoop.operations.Add(this);
		}

		// Called once a frame by the loop; true when the operation has finished.
		internal virtual bool Step()
		{
			return true;
		}

		internal void Complete()
		{
			done = true;
			if (completedHandlers != null)
			{
				completedHandlers(this);
			}
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset
		{
			get { return loaded; }
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset
		{
			get { return null; }
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle
		{
			get { return null; }
		}
	}

	public sealed class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path)
		{
			Debug.LogError(File.Exists(path) ? "Unable to read header from archive file: " + path : "Unable to open archive file: " + path);
			return null;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			LoadFromFile(path);
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request.Begin();
			return request;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.Begin();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			destroyed = true;
		}
	}
}
