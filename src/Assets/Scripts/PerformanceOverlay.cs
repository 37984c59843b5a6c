/*
 * Declares an empty singleton component whose behaviour all comes from the Singleton base.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerformanceOverlay : Singleton<PerformanceOverlay>
{

}
