/*
 * Shows a widget while an in-app purchase transaction runs, and only on the most recently
 * registered active controller. A singleton manager owns the shared list. Controllers add
 * themselves in Start and OnEnable and remove themselves in OnDisable and OnDestroy. All
 * controllers cache that list in one static field. On a start or finish event, only the controller
 * at the end of the list shows or hides its widget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;


/// <summary>
/// Owns the list shared by every controller; Awake replaces it with a fresh, empty list.
/// </summary>
public class _IAPPurchaseWidgetManager : Singleton<_IAPPurchaseWidgetManager>
{
  public List<IAPPurchaseWidgetController> activeWidgets = new List<IAPPurchaseWidgetController>();

  protected override void Awake()
  {
    base.Awake();
    activeWidgets = new List<IAPPurchaseWidgetController>();
  }
}

public class IAPPurchaseWidgetController : MonoBehaviour
{
  [SerializeField] private GameObject widget;
  
  public bool disableWidgetOnControllerDisable = true;
  /// <summary>
  /// Filled lazily in each callback, because Unity runs OnEnable before Start and it may still be
  /// null then.
  /// </summary>
  private static List<IAPPurchaseWidgetController> _activeWidgets;

  // Use this for initialization
  void Start()
  {
    _activeWidgets = _IAPPurchaseWidgetManager.instance.activeWidgets;
    IAPManager.instance.OnIAPTransactionStarted += OnIAPStarted;
    IAPManager.instance.OnIAPTransactionFinished += OnIAPFinished;
    widget.SetActive(false);

    // Both Start and OnEnable register, so this check keeps a single entry per controller.
    if (!_activeWidgets.Contains(this))
      _activeWidgets.Add(this);
  }


  void OnEnable()
  {  
    if (_activeWidgets == null)
      _activeWidgets = _IAPPurchaseWidgetManager.instance.activeWidgets;

    // only want to store a ref to active widgets
    if (!_activeWidgets.Contains(this))
      _activeWidgets.Add(this);
  }

  void OnDisable()
  {
    if (_activeWidgets == null)
      _activeWidgets = _IAPPurchaseWidgetManager.instance.activeWidgets;

    if (disableWidgetOnControllerDisable)
      widget.SetActive(false);

    // Removing this controller lets the previously registered one become the last entry again.
    _activeWidgets.Remove(this);
  }

  public void OnIAPStarted()
  {
    // early outs if another widget was created after this one is active
    if (_activeWidgets.Count > 0 && _activeWidgets.GetLast() != this)
      return;

    // A registered controller that is inactive still blocks the others but shows nothing.
    if (!isActiveAndEnabled)
      return;

    widget.SetActive(true);
  }

  public void OnIAPFinished(bool success)
  {
    if (_activeWidgets.Count > 0 && _activeWidgets.GetLast() != this)
      return;

    // early out if already hidden and disabled
    if (!isActiveAndEnabled && !widget.activeSelf)
      return;
    
    widget.SetActive(false);
  }

  void OnDestroy()
  {

    if (_activeWidgets == null)
      _activeWidgets = _IAPPurchaseWidgetManager.instance.activeWidgets;

    if (_activeWidgets.Contains(this))
      _activeWidgets.Remove(this);

    IAPManager.instance.OnIAPTransactionStarted -= OnIAPStarted;
    IAPManager.instance.OnIAPTransactionFinished -= OnIAPFinished;
  }
}
