using UnityEngine;
using UnityEngine.UI;

public class PurchasePackOptionsPanel : MonoBehaviour
{
    public void SetPack(Package pack)
    {
        PurchasePackOptionButton[] options = GetComponentsInChildren<PurchasePackOptionButton>(true);
        if (options.Length == 0)
        {
            GameObject option = new GameObject("PurchasePackOptionButton", typeof(RectTransform), typeof(Image), typeof(Button));
            option.transform.SetParent(transform, false);
            options = new PurchasePackOptionButton[] { option.AddComponent<PurchasePackOptionButton>() };
        }

        for (int i = 0; i < options.Length; i++)
        {
            options[i].SetPack(pack);
        }
    }
}
