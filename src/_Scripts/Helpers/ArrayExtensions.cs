/*
 * Picks a uniformly random array element; an empty array throws.
 */
using UnityEngine;

public static class ArrayExtensions 
{
	public static T Random<T> (this T[] array) 
	{
		return array [UnityEngine.Random.Range (0, array.Length)];
	}
}
