/*
 * Reports this cheat as off, so the base shows the inactive image.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheatRuntimeStatsDisplayToggle : CheatToggleDisplayer
{
  protected override bool IsActive()
  {
    return false;
  }
}
