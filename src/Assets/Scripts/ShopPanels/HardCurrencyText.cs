/*
 * Keeps a Text showing the player's formatted gold total. It updates when the inventory or the
 * pending inventory changes for gold, and also on enable and on Start. The handlers ignore the
 * delta and always reformat the whole total.
 */
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class HardCurrencyText : MonoBehaviour 
{
  #region Member Variables
  private Text text;
  #endregion
    
  #region Monobehavior Functions
  private void Awake()
  {
    text = GetComponent<Text>();
  }

  private void Start()
  {
    InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
    InventoryManager.instance.OnPendingInventoryChanged += OnPendingInventoryChanged;
    // Fills the label once at start; the delta of 0 is not used by the handler.
    OnInventoryChanged("gold", 0);
  }

  private void OnDestroy()
  {
    InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
    InventoryManager.instance.OnPendingInventoryChanged -= OnPendingInventoryChanged;
  }

  private void OnEnable()
  {
    // Refreshes on re-enable, so a total that changed while the object was inactive still gets
    // shown.
    OnInventoryChanged("gold", 0);
  }
  #endregion

  #region Member Methods
  public void OnInventoryChanged(string itemID, double delta)
  {
    if (itemID != "gold")
    {
      return;
    }
    // Shows the full total read with the false flag, not the sum of deltas.
    text.text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem("gold", false));
  }

  public void OnPendingInventoryChanged(string itemID, double delta)
  {
    // Pending changes take the same path, so the whole gold total is reformatted.
    OnInventoryChanged(itemID, delta);
  }
  #endregion
}
