/*
 * Declares an interface whose LoadData returns an IEnumerator, so loading can run as a Unity
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public interface ICSVLoadingManager 
{
	IEnumerator LoadData ();
}
