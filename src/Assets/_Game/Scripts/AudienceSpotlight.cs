using UnityEngine;

public class AudienceSpotlight : MonoBehaviour
{
    private Vector3 swingStartPos;
    private Vector3 swingEndPos;
    private Vector3 swingControlPoint;
    private Vector3 swingControlPoint2;
    private RectTransform parentRectTrans;
    private bool right;
    private float arcWidth;
    private float elapsed;
    private const float interval = 8.5f;
    private const float c1 = 0.15f;
    private const float c2 = 1f;
    private const float c3 = 0.3f;

    private void Start()
    {
        parentRectTrans = transform.parent as RectTransform;

        if (transform.localPosition.y > 0f)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, parentRectTrans.rect.height * 0.5f);
        }
        else
        {
            transform.localPosition = new Vector3(transform.localPosition.x, -parentRectTrans.rect.height * 0.5f);
        }

        right = transform.localPosition.x > 0f;
        arcWidth = parentRectTrans.rect.width * c3;

        UpdatePoints();
    }

    private void Update()
    {
        if (elapsed > interval)
        {
            elapsed = 0f;
            transform.localPosition = swingEndPos;
            UpdatePoints();
        }
        else
        {
            elapsed += Time.deltaTime;

            var t = elapsed / interval;
            transform.localPosition = RandomExtensions.BezierCubic(
                swingStartPos,
                swingEndPos,
                swingControlPoint,
                swingControlPoint2,
                t
            );
        }
    }

    private void UpdatePoints()
    {
        var bottom = transform.localPosition.y < 0f;

        swingStartPos = transform.localPosition;

        if((right && transform.localPosition.x + arcWidth > parentRectTrans.rect.width * 0.5f) ||
            (!right && transform.localPosition.x - arcWidth < parentRectTrans.rect.width * -0.5f)) {
            var vert = new Vector3(0, parentRectTrans.rect.height * (bottom ? 1 : -1));
            swingEndPos = transform.localPosition + vert;
            swingControlPoint = new Vector3(arcWidth * (right ? c3 : -c3), 0) + swingStartPos;
            swingControlPoint2 = new Vector3(arcWidth * (right ? c3 : -c3), vert.y) + swingStartPos;
            right = !right;
        } else {
            var offset = new Vector3(arcWidth * (right ? 1 : -1), parentRectTrans.rect.height * (bottom ? 1 : -1));

            swingEndPos = transform.localPosition + offset;
            swingControlPoint = new Vector3(offset.x * c1, offset.y * 0f) + swingStartPos;
            swingControlPoint2 = new Vector3(offset.x * 0.85f, offset.y * 1f) + swingStartPos;
        }
    }
}
