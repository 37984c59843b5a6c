/*
 * Scales this UI element uniformly, once at Start, so its width or height matches its parent's.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleToParent : MonoBehaviour
{
    public enum ScaleTo
    {
        Width,
        Height
    }
    [SerializeField]
    private ScaleTo scaleTo;
    
    private RectTransform _parentTransform;
    private RectTransform _myTransform;

	// Use this for initialization
	void Start ()
    {
        _parentTransform = transform.parent as RectTransform;
        _myTransform = transform as RectTransform;

        Resize();
	}

    private void Resize()
    {
        Vector2 parentSize = _parentTransform.rect.size;
        Vector2 mysize = _myTransform.rect.size;

        EditorLog.LogFormat("Parent Size: ({0},{1}), My Size: ({2},{3})", parentSize.x, parentSize.y, mysize.x, mysize.y);

        float scale = 1;
        if (scaleTo == ScaleTo.Width)
        {
            // For example, a parent width of 800 and an own width of 400 give scale 2. The other
            // axis grows by the same factor, so it may overflow or fall short of the parent.
            scale = parentSize.x/mysize.x;
        }
        else
        {
            scale = parentSize.y/mysize.y;
        }

        transform.localScale = Vector3.one*scale;

        EditorLog.LogFormat("Resizing to {0}", scale);
    }
}
