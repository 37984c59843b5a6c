// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes hold no objects of their own).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly int handle;

		internal Scene(int handle)
		{
			this.handle = handle;
		}

		internal int Handle
		{
			get { return handle; }
		}

		public string name
		{
			get
			{
				if (handle == -1)
				{
					return "DontDestroyOnLoad";
				}
				SceneManager.Record r = SceneManager.Find(handle);
				return r == null ? null : r.name;
			}
		}

		public int buildIndex
		{
			get
			{
				SceneManager.Record r = SceneManager.Find(handle);
				return r == null ? -1 : r.buildIndex;
			}
		}

		public bool isLoaded
		{
			get { return handle == -1 || SceneManager.Find(handle) != null; }
		}

		public bool IsValid()
		{
			return handle == -1 || SceneManager.Find(handle) != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in GameObject.LiveObjects())
			{
				if (go.transform.parent == null && (go.dontDestroyOnLoad ? -1 : go.sceneHandle) == handle)
				{
					roots.Add(go);
				}
			}
			return roots.ToArray();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.handle == b.handle;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.handle != b.handle;
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).handle == handle;
		}

		public override int GetHashCode()
		{
			return handle;
		}
	}

	public static class SceneManager
	{
		internal class Record
		{
			public int handle;
			public string name;
			public int buildIndex;
		}

		class SceneOperation : AsyncOperation
		{
			public Action action;
			public bool needsActivation;

			internal override bool Step()
			{
				if (needsActivation && !allowSceneActivation)
				{
					progressValue = 0.9f;
					return false;
				}
				action();
				return true;
			}
		}

		static readonly List<string> buildScenes = new List<string> { "LoadingScene", "MainRing", "MainGUI", "ClearScene" };
		static readonly List<Record> loaded = new List<Record>();
		static int nextHandle = 1;
		static int activeHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static event Action<Scene> sceneUnloaded;

		public static event Action<Scene, Scene> activeSceneChanged;

		static SceneManager()
		{
			Reset();
		}

		internal static void Reset()
		{
			loaded.Clear();
			Record first = NewRecord(buildScenes[0]);
			loaded.Add(first);
			activeHandle = first.handle;
		}

		static Record NewRecord(string name)
		{
			int index = buildScenes.IndexOf(name);
			if (index < 0)
			{
				buildScenes.Add(name);
				index = buildScenes.Count - 1;
			}
			return new Record { handle = nextHandle++, name = name, buildIndex = index };
		}

		internal static int ActiveSceneHandle
		{
			get { return activeHandle; }
		}

		internal static Record Find(int handle)
		{
			foreach (Record r in loaded)
			{
				if (r.handle == handle)
				{
					return r;
				}
			}
			return null;
		}

		public static int sceneCount
		{
			get { return loaded.Count; }
		}

		public static Scene GetActiveScene()
		{
			return new Scene(activeHandle);
		}

		public static Scene GetSceneAt(int index)
		{
			return new Scene(loaded[index].handle);
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (Record r in loaded)
			{
				if (r.name == name)
				{
					return new Scene(r.handle);
				}
			}
			return new Scene(0);
		}

		static string NameOf(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < buildScenes.Count ? buildScenes[buildIndex] : null;
		}

		static void DoLoad(string name, LoadSceneMode mode)
		{
			Scene previousActive = GetActiveScene();
			Record r = NewRecord(name);
			if (mode == LoadSceneMode.Single)
			{
				foreach (Record old in loaded.ToArray())
				{
					DoUnload(old);
				}
				Lifecycle.DestroyAll(go => !go.dontDestroyOnLoad);
				loaded.Add(r);
				activeHandle = r.handle;
				Time.LevelLoaded();
			}
			else
			{
				loaded.Add(r);
			}
			if (sceneLoaded != null)
			{
				sceneLoaded(new Scene(r.handle), mode);
			}
			if (mode == LoadSceneMode.Single && activeSceneChanged != null)
			{
				activeSceneChanged(previousActive, new Scene(r.handle));
			}
		}

		static void DoUnload(Record r)
		{
			if (!loaded.Contains(r))
			{
				return;
			}
			Lifecycle.DestroyAll(go => !go.dontDestroyOnLoad && go.sceneHandle == r.handle);
			loaded.Remove(r);
			if (activeHandle == r.handle && loaded.Count > 0)
			{
				activeHandle = loaded[0].handle;
				if (activeSceneChanged != null)
				{
					activeSceneChanged(new Scene(r.handle), new Scene(activeHandle));
				}
			}
			if (sceneUnloaded != null)
			{
				sceneUnloaded(new Scene(r.handle));
			}
		}

		static AsyncOperation Queue(Action action, bool needsActivation)
		{
			SceneOperation op = new SceneOperation { action = action, needsActivation = needsActivation };
			op.Begin();
			return op;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Queue(() => DoLoad(sceneName, mode), false);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return Queue(() => DoLoad(sceneName, mode), true);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			Scene s = GetSceneByName(sceneName);
			Record r = Find(s.Handle);
			if (r == null || loaded.Count <= 1)
			{
				Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported: " + sceneName);
				return null;
			}
			return Queue(() => DoUnload(r), false);
		}
	}
}
