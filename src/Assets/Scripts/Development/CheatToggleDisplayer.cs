/*
 * Each frame, asks the subclass whether its cheat is on and shows one of two images to match. It
 * calls SetActive only when an image's current state differs, so an unchanged state causes no
 * work.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public abstract class CheatToggleDisplayer : MonoBehaviour
{
  [SerializeField]
  private Image m_ActiveState;
  [SerializeField]
  private Image m_InactiveState;

  protected abstract bool IsActive();

  public void Update()
  {
    bool active = IsActive();
    if (active != m_ActiveState.gameObject.activeSelf)
    {
      m_ActiveState.gameObject.SetActive(active);
    }
    if (active == m_InactiveState.gameObject.activeSelf)
    {
      m_InactiveState.gameObject.SetActive(!active);
    }
  }
}
