using System.Collections.Generic;
using UnityEngine;

public static class SingletonManager
{
	private static readonly List<MonoBehaviour> _singletons = new List<MonoBehaviour>();

	public static void Register(MonoBehaviour singleton)
	{
		if (!_singletons.Contains(singleton))
		{
			_singletons.Add(singleton);
		}
	}

	public static void DestroyAllSingletons()
	{
		for (int i = 0; i < _singletons.Count; i++)
		{
			if (_singletons[i] != null)
			{
				Object.Destroy(_singletons[i].gameObject);
			}
		}
		_singletons.Clear();
	}
}
