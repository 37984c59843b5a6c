/*
 * Reports this cheat as off, so the base shows the inactive image.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

public class CheatUnlimitedPurchasesToggle : CheatToggleDisplayer
{
  protected override bool IsActive()
  {
    return false;
  }
}
