/*
 * Pulses the object's scale between minScale and maxScale times its base scale, following the
 * shared PulseRegulator value so every pulsing object stays in step. StartPulsing records the base
 * scale and starts the regulator if it is not running. StopPulsing ends the coroutine and restores
 * the base scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PulsatingObject : MonoBehaviour {
    public bool Pulsing { get; protected set; }

    protected Vector3 startingScale;

    public float minScale = 1;
    public float maxScale = 1.06f;

    void Awake()
    {
        startingScale = gameObject.transform.localScale;
    }

	// Use this for initialization
	void Start () {
	}

    void Update()
    {
    }

    public void StartPulsing()
    {
        startingScale = gameObject.transform.localScale;

        if (!Singleton<PulseRegulator>.instance.active)
        {
            Singleton<PulseRegulator>.instance.StartScaling();
        }

        this.Pulsing = true;
        // The coroutine is started by name so that StopPulsing can stop it by the same name.
        this.StartCoroutine("Pulse");
    }

    public void StopPulsing()
    {
        this.Pulsing = false;
        this.StopCoroutine("Pulse");

        transform.localScale = startingScale;
    }

    public IEnumerator Pulse()
    {
        Vector3 minScaleV = startingScale * minScale;
        Vector3 maxScaleV = startingScale * maxScale;

        PulseRegulator nateDogg = Singleton<PulseRegulator>.instance;

        while (this.Pulsing)
        {
            float mod = nateDogg.scaleModifier;
            // With the defaults 1 and 1.06, a modifier of 0.5 gives 1.03 times the base scale.
            Vector3 scaleV = Vector3.Lerp(minScaleV, maxScaleV, mod);

            gameObject.transform.localScale = scaleV;
            yield return new WaitForSeconds(PulseRegulator.kUpdateInterval);
        }
        
        transform.localScale = startingScale;
    }
}
