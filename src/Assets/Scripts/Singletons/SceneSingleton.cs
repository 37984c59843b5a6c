using UnityEngine;

public class SceneSingleton<T> : MonoBehaviour where T : Component
{
	private static T _instance;

	public static T instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();
			}
			return _instance;
		}
	}

	public static bool HasInstance()
	{
		return instance != null;
	}

	protected virtual void Awake()
	{
		if (_instance == null)
		{
			_instance = this as T;
		}
	}
}
