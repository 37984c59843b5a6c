/*
 * Shows one free card slot as available or unavailable by comparing backend time with an unlock
 * time given through SetNextUnlock. Update polls that time about ten times a second and refreshes
 * the sprite and name only when the state flips. UpdateUI does nothing until Start has found the
 * name container, so SetNextUnlock can safely be called before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FreeCardPanel : MonoBehaviour
{
  [SerializeField]
  private Image cardImage;

  [SerializeField]
  private Sprite availableSprite;

  [SerializeField]
  private Sprite unavailableSprite;

  /// <summary>
  /// Sort key that FreeCardsCategoryWidget uses to pair this panel with the unlock time at the same
  /// index.
  /// </summary>
  public int cardIndex;

  private CardPackNameContainer _packNameContainer;

  private DateTime unlockTime;
  private bool _available;

  private bool _started = false;
  /// <summary>
  /// Seconds accumulated since the last time check, so the backend clock is read at most once per
  /// 0.1 seconds.
  /// </summary>
  private float _updateLimiter = 0f;
  void Start()
  {   
    _packNameContainer = GetComponentInChildren<CardPackNameContainer>();

    _started = true;
	UpdateUI();
  }

  void Update()
  {
    _updateLimiter += Time.deltaTime;

    // limit 
    if (_updateLimiter >= 0.1f) {
      _updateLimiter = 0f;

      DateTime now = Singleton<IdleEngine.Modules.BackendManager>.instance.GetTime(true, true, false);
      // True while the unlock moment is still ahead of now.
      bool futureUnlockTime = now.CompareTo(unlockTime) < 0;
      if (!_available && !futureUnlockTime) {  // changed from false to true
        _available = true;
        UpdateUI();
      } else if (_available && futureUnlockTime) { // changed from true to false
        _available = false;
        UpdateUI();
      }
    }
  }

  public void SetNextUnlock(DateTime unlockTime) {
    this.unlockTime = unlockTime;
    DateTime now = Singleton<IdleEngine.Modules.BackendManager>.instance.GetTime(true, true, false);
    // When now equals unlockTime this gives false, while Update counts that moment as available
    // and flips it on its next poll.
    _available = now.CompareTo(unlockTime) > 0;
    UpdateUI();
  }

  public void UpdateUI()
  {
	// Calls that arrive before Start only store state; Start applies it once the container is
	// found.
	if (!_started)
		return;
		
    if (_available)
    {
      cardImage.sprite = availableSprite;
      _packNameContainer.gameObject.SetActive(true);
    }
    else
    {
      cardImage.sprite = unavailableSprite;
      _packNameContainer.gameObject.SetActive(false);
    }
  }
}
