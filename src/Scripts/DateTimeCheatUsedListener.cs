/*
 * Declares an interface with a single TimeChanged callback that takes no arguments.
 */
using UnityEngine;

public interface DateTimeCheatUsedListener 
{
	void TimeChanged ();
}
