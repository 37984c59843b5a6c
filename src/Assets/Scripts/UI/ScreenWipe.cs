/*
 * Each time the object is enabled, the child Image's vertical scale shrinks from full toward zero,
 * one step per frame, and its fill amount is then set to zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ScreenWipe : MonoBehaviour
{
    private Image wipeImage;

    // Use this for initialization
    void Awake()
    {
        wipeImage = GetComponentInChildren<Image>();
        wipeImage.transform.localScale = Vector3.one;
    }
    
    void OnEnable()
    {
        wipeImage.transform.localScale = Vector3.one;
        StartCoroutine(Wipe());
    }

    // Update is called once per frame
    void Update()
    {
	}

    IEnumerator Wipe()
    {
        // Waits one frame at full scale. Fill steps down by 0.07 from 1, so 15 frames are drawn,
        // ending at scale 0.02 before fillAmount hides it.
        yield return null;

        float fill = 1;

        while (fill > 0)
        {
            wipeImage.transform.localScale = new Vector3(1, fill, 1);

            fill -= 0.07f;

            yield return null;
        }

        wipeImage.fillAmount = 0;
    }
}
