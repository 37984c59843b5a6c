using UnityEngine;
using UnityEngine.UI;

public class SpecialDealPanel : PackCategoryContentPanel
{
  #region Member Variables
  [SerializeField] private Text nameLabel;
  #endregion

  #region Member Methods
  public void SetNameLabel(Text label)
  {
    if (nameLabel != null && label != null)
    {
      nameLabel.text = label.text;
    }
  }
  #endregion
}
