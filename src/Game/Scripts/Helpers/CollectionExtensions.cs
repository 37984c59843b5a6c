using System.Collections.Generic;

public static class CollectionExtensions
{
	public static T Pop<T>(this List<T> list)
	{
		return list.Pop(list.Count - 1);
	}

	public static T Pop<T>(this List<T> list, int index)
	{
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static T GetLast<T>(this IList<T> list)
	{
		return list[list.Count - 1];
	}

	public static T Get<T>(this IList<T> list, int index)
	{
		if (list == null || index < 0 || index >= list.Count)
		{
			return default(T);
		}
		return list[index];
	}

	public static T GetRandom<T>(this IList<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	public static bool AddExclusive<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}
}
