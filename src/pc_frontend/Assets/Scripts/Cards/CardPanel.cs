/*
 * Base for card panels: caches its RectTransform on Awake and supplies placeholder localization
 * terms, a grade of 0 and a null model for subclasses to override.
 */
using UnityEngine;

public class CardPanel : MonoBehaviour
{
    public RectTransform rectTransform
    {
        get;
        set;
    }

    protected virtual void Awake()
    {
        this.rectTransform = base.transform as RectTransform;
    }

    public virtual string CardNameTerm()
    {
        return "General/NA";
    }

    public virtual string CardSubtitleTerm()
    {
        return "General/NA";
    }
    public virtual void OnLocalizeCardSubtitle()
    { }

    public virtual int CardGrade()
    {
        return 0;
    }

    public virtual object Model()
    {
        return null;
    }
}
