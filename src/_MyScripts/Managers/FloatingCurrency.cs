/*
 * Animates a pooled 3D currency pickup from where it was spawned to a target point, then hands it
 * back to the object pool. GetFloatingCurrencyForType makes sure the manager has created the
 * pools, then spawns one pickup by type. Animate runs a coroutine that may first burst the pickup
 * outward. It then flies the pickup to the destination, along a Bezier curve or, when a Rigidbody
 * is attached, by steering the body. At the end OnComplete fires once, and PrepareForRecycle
 * resets the per-run state before the object returns to the pool.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FloatingCurrency : MonoBehaviour
{
    public enum FloatingCurrencyType
    {
        Cash,
        Gold,
		EventToken,
		PerkPoint,
		Shard
    }

    /// <summary>
    /// kRange scales the xMod/yMod spread; angleRange is the largest sideways turn, in degrees, of
    /// the default flight curve.
    /// </summary>
    const float kRange = 1.2f;
    const float angleRange = 95.0f;
    /// <summary>
    /// While false, finished pickups are recycled rather than destroyed.
    /// </summary>
    private static bool destroyOnComplete = false;
    /// <summary>
    /// Length in seconds of the outward burst, used only when burstRadius &gt; 0.
    /// </summary>
    public float burstDuration = 0.8f;

    [HideInInspector]
    public float xMod = 0;
    [HideInInspector]
    public float yMod = 0;
    [HideInInspector]
    public float burstRadius;

    public FloatingCurrencyType currencyType;

    /// <summary>
    /// Multiplies elapsed time in both coroutines; 1 is normal speed.
    /// </summary>
    private float timescale = 1f;
    private float _modRatio;
    private Vector3 _rotationVector;
    private Rigidbody _body;
    private List<Vector3> bezierPoints = new List<Vector3>();

    public Action OnComplete;

    void Awake()
    {
        // Awake runs once per instance and PrepareForRecycle leaves _modRatio alone, so a reused
        // pickup keeps its curve bias unless SetModRatio is called again.
        SetModRatio(UnityEngine.Random.value);
        _body = GetComponent<Rigidbody>();
        if (_body != null)
        {
            _body.isKinematic = true;
        }
    }

    public void SetModRatio(float ratio)
    {
        _modRatio = Mathf.Clamp(ratio, 0, 1);
        // Example: ratio 0.5 gives range 1.6, so one axis gets 1.6 and the other 1/1.6 = 0.625,
        // chosen at random.
        float range = ratio * kRange + 1; //  will always be in [ 1, kRange + 1 ]
        bool biasedAxis = UnityEngine.Random.value >= 0.5f;
        xMod = biasedAxis ? range : 1 / range;
        yMod = biasedAxis ? 1 / range : range;
    }

    public void SetBezierControlPoints(List<Vector3> newBezierPts)
    {
        // Null clears the list, so the flight falls back to one default control point.
        if (newBezierPts == null)
        {
            bezierPoints.Clear();
        }
        else
        {
            bezierPoints.Clear();
            bezierPoints.AddRange(newBezierPts);
        }
    }

    public static FloatingCurrency GetFloatingCurrencyForType(FloatingCurrencyType type)
    {
        FloatingCurrency r = null;


        // Pools are created lazily by the first request.
        if (Singleton<FloatingCurrencyManager>.instance.Woke == false)
            Singleton<FloatingCurrencyManager>.instance.WakeUp();

        if (r == null)
        {
            switch (type)
            {
                case FloatingCurrencyType.Gold:
                    r = ObjectPool.instance.Spawn("floating-gold").GetComponent<FloatingCurrency>();
                    break;

				case FloatingCurrencyType.EventToken:
					r = ObjectPool.instance.Spawn("floating-event").GetComponent<FloatingCurrency>();
					break;

				case FloatingCurrencyType.PerkPoint:
					r = ObjectPool.instance.Spawn("floating-perk").GetComponent<FloatingCurrency>();
					break;

				case FloatingCurrencyType.Shard:
                    r = ObjectPool.instance.Spawn("floating-shard").GetComponent<FloatingCurrency>();
                    break;
                // Cash, and any type not listed above, uses the cash pool.
                default:
                    r = ObjectPool.instance.Spawn("floating-cash").GetComponent<FloatingCurrency>();
                    break;
            }
        }

        r.currencyType = type;
        r.hideFlags = HideFlags.None; //  must be visible to scene at this point

        return r;
    }

    public void Animate(Vector3 destination)
    {
        // The coroutine runs on this object, so the object must be active when Animate is called.
        base.StartCoroutine(this.AnimateToDestination(destination));
    }

    IEnumerator BurstRoutine()
    {
        // Waits for a physics step before reading the start position.
        yield return new WaitForFixedUpdate();

        Vector3 startPos = transform.position;
        Vector3 destination = startPos;
        // The pickup grows from half to full size during the burst.
        Vector3 startScale = 0.5f * transform.localScale;
        Vector3 endScale = transform.localScale;
        Vector3 offset = Vector3.zero;
        if (burstRadius > 0)
        {
            // A random direction flattened onto the screen plane, so the offset is at most
            // burstRadius long.
            offset = UnityEngine.Random.onUnitSphere * burstRadius;
            offset.z = 0;
            destination += offset;
        }

        //  accelerate away from spawn point
        if (_body != null)
        {
            _body.isKinematic = false;
            _body.AddForce(offset * 10f);   //	initial boost
            _body.drag = 0.5f;
            // Collisions are off so the burst is not deflected by other bodies.
            _body.detectCollisions = false;
        }

        float elapsed = 0;
        float duration = Mathf.Max(0.0f, this.burstDuration);
        float p = 0;
        float t = 0;
        float k1 = 0.05f; //  initial impulse acceleration period
        float k2 = 0.65f; //  delta t accrued over initial accel period [ meaning this is really slow initially ]

        //  1 kg mass is default, no need to account for it
        float force = 1650f;
        float lowForce = 45f;
        float lowDrag = 6;
        float hiDrag = 35;
        bool slowed = false;

        // strongPushes is 0 only on the first pass, so the strong push and low drag apply exactly
        // once; every later pass gets the weak push and high drag.
        int strongPushes = 0;
        while (elapsed < duration)
        {
            elapsed += Time.fixedDeltaTime * timescale;
            p = elapsed / duration;

            //  apply strong force for first portion of pass
            if (strongPushes++ < 1)
            {
                // The first step eases in: with fixedDeltaTime 0.02 and duration 0.8, p = 0.025
                // gives t = 0.325, and sin(0.325·π/2) ≈ 0.49.
                t = p / k1 * k2;
                t = Mathf.Sin(t * 3.1415926f * 0.5f);
                if (_body != null)
                {
                    _body.AddForce(offset * force);
                    _body.drag = lowDrag;
                }
            }
            else
            {
                // Later steps map p from 0.05..1 onto t from 0.65..1.
                t = k2 + (p - k1) / (1.0f - k1) * (1.0f - k2);
                if (_body != null)
                {
                    //  need to apply here to avoid bursting too far
                    _body.AddForce(offset * lowForce);
                    _body.drag = hiDrag;
                }
            }

            if (_body == null)
            {
                transform.position = Vector3.Lerp(startPos, destination, t);
            }
            else
            {
                //  slow down as we hit max burst distance
                Vector3 vec = transform.position - startPos;
                // Drag is tripled once, when the pickup passes 95% of burstRadius from its start.
                if (!slowed && vec.magnitude > burstRadius * 0.95f)
                {
                    _body.drag *= 3;
                    slowed = true;
                }
            }

            // Spins from 180 to 360 times the rotation vector, matching the 180 set before the
            // burst and the 360 the flight starts from.
            transform.localRotation = Quaternion.Euler(this._rotationVector * Mathf.Lerp(180f, 360f, t));

            transform.localScale = Vector3.Lerp(startScale, endScale, t);


            yield return new WaitForFixedUpdate();
        }

    }

    IEnumerator AnimateToDestination(Vector3 destination)
    {
        // Starts a frame later, so position, burstRadius and control points set right after
        // Animate are in place before they are read.
        yield return null;

        this._rotationVector = UnityEngine.Random.onUnitSphere;
        float duration = 0.8f;

        if (burstRadius > 0)
        {
            transform.localRotation = Quaternion.Euler(this._rotationVector * 180);
            yield return BurstRoutine();
            // After a burst the flight is shorter: 0.5 s instead of 0.8 s.
            duration = 0.5f;
        }
        else
        {
            transform.localRotation = Quaternion.Euler(this._rotationVector * 360);
        }

        float elapsed = 0;
        float t = 0;
        float s = 1;
        Vector3 sourcePos = transform.position;
        Vector3 startScale = transform.localScale;

        //  we're adding facade of randomness to animation
        Vector3 vectorToDestination = destination - sourcePos;

        // Turn of the default path: _modRatio 0 gives 95°, 0.5 gives 0° and 1 gives -95°, so the
        // curve bows to one side or the other.
        float angle = angleRange - (2.0f * _modRatio * angleRange);
        vectorToDestination = Quaternion.Euler(new Vector3(0, 0, angle)) * vectorToDestination;


        if (bezierPoints.Count == 0)
        {
            // The default control point sits 40% of the way along the turned vector from the
            // start.
            Vector3 bezierPoint = sourcePos + (vectorToDestination * 0.4f);
            bezierPoints.Add(bezierPoint);
        }
        // A non-kinematic body sends every pass into the physics branch below, so the Bezier path
        // is used only when there is no Rigidbody.
        if (_body != null)
            _body.isKinematic = false;

        // Ends when t reaches 0.99; in the physics branch t comes from how far the body has
        // travelled along y (or x when the y values match), so the flight time there is not fixed.
        while (t < 0.99)
        {
            if (_body != null && !_body.isKinematic)
            {
                s = 1.0f;
                //	this is a handoff to a rigidbody simulation
                Vector3 backToMe = destination - transform.position;
                backToMe.z = 0;
                if (t > 0.5f)
                {
                    // In the second half the velocity would cover the remaining gap in one physics
                    // step, capped at 40 units/s: 0.2 units left with a 0.02 s step gives 10.
                    float mag = Mathf.Min(backToMe.magnitude / Time.fixedDeltaTime, 40.0f);
                    backToMe = backToMe.normalized * mag;
                    _body.velocity = backToMe;
                }
                else
                {
                    backToMe = backToMe.normalized * 45f;
                    _body.AddForce(backToMe);
                    _body.drag = 1f;
                }
                //  we will suss out which number was used by looking at how Y coordinate should be tweened
                //   using x will be easier in case of an early transition, and will keep animation the same
                if (Mathf.Approximately(sourcePos.y, destination.y))
                    t = Mathf.Approximately(sourcePos.x, destination.x) ? 1f : Mathf.InverseLerp(sourcePos.x, destination.x, transform.position.x);
                else
                    t = Mathf.InverseLerp(sourcePos.y, destination.y, transform.position.y);

            }
            else
            {
                // Without a body, t is eased by 1 - cos(x·π/2), which starts slowly: half the time
                // gives t ≈ 0.29, and t reaches 0.99 at about 99.4% of the duration.
                t = elapsed / duration;
                //	a fast start ...
                t = 1 - Mathf.Cos(t * 0.5f * 3.1415926f);

                // Scale factor 2 - (2t² - 1)² is 1 at t = 0, 2 at t ≈ 0.71 and back to 1 at t = 1,
                // so the pickup swells mid-flight; the physics branch keeps it at 1.
                s = ((2 * t * t) - 1);
                s *= s;
                s = 2 - s;
                if (bezierPoints.Count == 1)
                {
                    //  simple quadratic path to here
                    transform.position = RandomExtensions.BezierQuad(sourcePos, destination, bezierPoints[0], t);
                }
                else if (bezierPoints.Count >= 2)
                {
                    //  cubic curve through both control points
                    transform.position = RandomExtensions.BezierCubic(sourcePos, destination, bezierPoints[0], bezierPoints[1], t);
                }
            }
            // Adds two full turns over the flight on top of the 360 start.
            transform.localRotation = Quaternion.Euler(this._rotationVector * (720 * t + 360));

            transform.localScale = s * startScale;

            elapsed += Time.deltaTime * timescale;
            yield return new WaitForFixedUpdate();
        }

        if (OnComplete != null)
        {   //  trigger action before destroy, allow for overrides
            // Cleared after firing so a recycled instance does not call an old handler.
            OnComplete();
            OnComplete = null;
        }

        if (destroyOnComplete)
            Destroy(this.gameObject);
        else
            PrepareForRecycle();
    }

    void PrepareForRecycle()
    {
        gameObject.SetActive(false);
        // Unparented so the pooled object does not follow, or get destroyed with, its last parent.
        gameObject.transform.SetParent(null);
        gameObject.hideFlags = HideFlags.HideInHierarchy; //  hides in scene list & thwarts loops trying to tween transparency
        this.bezierPoints.Clear();
        this.timescale = 1;
        _rotationVector = Vector3.zero; //  needs to regenerate each use
        // Kinematic again, the same state Awake sets, until the next Animate.
        if (_body != null)
        {
            //  reset rigid body for next go-'round
            _body.isKinematic = true;
        }

        ObjectPool.instance.Recycle(this.gameObject);
    }
}
