/*
 * Every ten seconds, points the cutout overlay at this object and at the serialized secondary
 * rect; OnClick only logs a message.
 */
using System.Collections;
using UnityEngine;

public class OverlayTester : MonoBehaviour {
    [SerializeField]
    private RectTransform _secondary;

    private IEnumerator Start()
    {
        while (true)
        {
            SceneSingleton<OverlayWithCutout>.instance.SetTarget(transform as RectTransform);
            SceneSingleton<OverlayWithCutout>.instance.SetSecondaryTarget(_secondary);
            yield return new WaitForSeconds(10f);
        }
    }

    public void OnClick()
    {
        Debug.Log("Clicked");
    }
}
