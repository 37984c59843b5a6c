/*
 * Wraps a dialog panel with animated show and hide, optional injected content and back-button
 * handling, and keeps DialogManager and BackButtonManager informed. SetDialogVisible is the
 * central path. It registers the dialog with DialogManager, activates it and runs AnimateObject,
 * or jumps straight to AnimationDone when treatAsFullScreen is set. It then pushes or pops a
 * back-button action. AnimationDone finishes a hide by deactivating the object, resetting alpha,
 * scale and interactability, and telling DialogManager. Content passed to SetContent is owned
 * here: ClearContent destroys it and unloads its creator, and OnDisable also calls ClearContent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GenericDialog : MonoBehaviour
{
	[SerializeField] private GameObject dialog;
	[SerializeField] private Localize title;
	[SerializeField] private Button _closeButton;
    [SerializeField] private GameObject header;

    /// <summary>
    /// Creator of the current content. While it is non-null, ClearContent still has to unload it,
    /// and OnDisable checks it to decide whether to clear.
    /// </summary>
    private AsyncDialog contentCreator;

    public GameObject content { get; private set; }

    [SerializeField] private Image _overlay;
	public Button closeButton { get { return _closeButton; } }    
	public Image overlay { get{ return _overlay; } }
	public bool treatAsFullScreen;
	[SerializeField]
	private bool _alwaysShowOverlay;
	public bool alwaysShowOverlay{
		get{ return _alwaysShowOverlay;}
	}
	public bool closeAfterIdle {
		get;
		set;
	}

    void Start()
	{	
        SceneSingleton<DialogManager>.instance.TrackDialog(this);
	}

    void OnEnable()
    {
		// Reset on every enable, so each showing starts with idle closing allowed, whatever an
		// earlier showing set.
		closeAfterIdle = true;
    }

	void OnDisable()
	{		
		// Removes the back-button close action pushed by SetDialogVisible, so a dialog disabled
		// from elsewhere does not leave that action behind.
		Singleton<BackButtonManager>.instance.PopAction(AnimateClose);

        if (SceneSingleton<DialogManager>.instance != null)
        {
            SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
        }

        if (contentCreator != null)
        {
            ClearContent();
        }

    }
    void OnDestroy()
    {
		if (SceneSingleton<DialogManager>.instance != null)
		{
			SceneSingleton<DialogManager>.instance.RemoveDialog(this);
		}
    }

	public void SetDialogVisible(bool visible)
	{
		// The two-argument call resolves to the overload below with disableBackButton false, so
		// the back button closes the dialog.
		SetDialogVisible(visible, true);
	}

	public void SetDialogVisible(bool visible, bool show = true, bool disableBackButton = false)
    {
        var cg = dialog.GetComponent<CanvasGroup>();

        if (visible)
        {
	        SceneSingleton<DialogManager>.instance.ShowDialog(gameObject);
            gameObject.SetActive(true);
        }

		// With show false neither the animation nor AnimationDone runs, so hiding this way leaves
		// the object active and only pops the back-button action.
		if(show)
		{
			// Full-screen dialogs skip the tween and change state at once through AnimationDone.
			bool shouldAnimate = !treatAsFullScreen;

			if(shouldAnimate)
			{
				AnimateObject(gameObject, dialog.transform, cg, visible);
			}else
			{
				AnimationDone(gameObject, dialog.transform, cg, visible);
			}
		}
			                                

        if(visible)
        {
			if(disableBackButton)
			{
				// DoNothing is pushed in place of AnimateClose, so the back button is consumed
				// while the dialog is open but cannot close it.
				Singleton<BackButtonManager>.instance.PushAction(DoNothing);
			}else
			{
				Singleton<BackButtonManager>.instance.PushAction(AnimateClose);
			}
        }else
        {
            Singleton<BackButtonManager>.instance.PopAction(AnimateClose);
        }
    }

	private void DoNothing()
	{
	}

    /// <summary>
    /// Back-button handler; it hides with animation through the one-argument overload.
    /// </summary>
    private void AnimateClose()
    {
        SetDialogVisible(false);
    }

	public bool IsVisible(){
		return gameObject.activeSelf;
	}

	public void Setup(Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta, Vector2 anchoredPosition, string titleTerm, bool showHeader, bool treatAsFullScreen, bool alwaysShowOverlay, bool showCloseButton)
	{
		RectTransform rectTrans = (RectTransform)dialog.transform;
		rectTrans.anchorMin = anchorMin;
		rectTrans.anchorMax = anchorMax;
		rectTrans.sizeDelta = sizeDelta;
		rectTrans.anchoredPosition = anchoredPosition;
        header.SetActive(showHeader);
		// With the header off, the close button is hidden whatever showCloseButton says. With the
		// header on, showCloseButton decides and the title term is applied.
		closeButton.gameObject.SetActive (showHeader);
		if (showHeader) {
			closeButton.gameObject.SetActive (showCloseButton);
			SetTitle(titleTerm);
		}

		this.treatAsFullScreen = treatAsFullScreen;
		_alwaysShowOverlay = alwaysShowOverlay;
	}

	public void SetTitle(string term)
	{
		title.SetTerm(term);
	}
	public void SetTitleText(string text)
	{
		// Sets raw text on the Text component in upper case, with no localization term lookup.
		title.GetComponent<Text>().text = text.ToUpper();
	}

    public void ClearContent()
    {
        if (content != null)
        {
			// Listeners on the close button belong to the content, so they are dropped along with
			// it.
			closeButton.onClick.RemoveAllListeners();
            UnityEngine.Object.Destroy(content);
            content = null;
        }

        if (contentCreator != null)
        {
            contentCreator.Unload();
            contentCreator = null;
        }
    }

    public void SetContent(GameObject content, AsyncDialog creator)
    {
        // Any earlier content is destroyed and its creator unloaded before the new pair is stored.
        ClearContent();
        this.content = content;
        // worldPositionStays false keeps the content's local layout values relative to the dialog
        // rather than its world position.
        content.transform.SetParent(dialog.transform, false);
        contentCreator = creator;
    }

    public static void AnimateObject(GameObject gameObj, Transform trans, CanvasGroup cg, bool visible)
	{
		if (visible) 
		{
			// Starts fully transparent and non-interactive; AnimationDone restores interactability
			// when the flow completes.
			cg.alpha = 0;
			cg.interactable = false;
			var tween = new GoTweenFlow (); // tween set so we can add a callback once it completes
			tween.insert (0, new GoTween (cg, 0.1f, new GoTweenConfig ().floatProp ("alpha", 1))); // fade in
			// The flow runs 0.2 s in total: fade in and grow to 110% over the first 0.1 s, then
			// shrink back to 100% from 0.1 s to 0.2 s.
			tween.insert (0, new GoTween (trans, 0.1f, new GoTweenConfig ().scale (1.1f, false))); // scale to 110%
			tween.insert (0.1f, new GoTween (trans, 0.1f, new GoTweenConfig ().scale (1f, false))); // scale back to 100%
			tween.setOnCompleteHandler (tween1 => {
				AnimationDone(gameObj, trans, cg, visible);
			});
			tween.autoRemoveOnComplete = true;
			tween.play ();
		} 
		else 
		{
			// Input is blocked at once while the 0.1 s fade to alpha 0 and shrink to 90% play.
			cg.interactable = false;
			var tween = new GoTweenFlow (); // tween set so we can add a callback once it completes
			tween.insert (0, new GoTween (cg, 0.1f, new GoTweenConfig ().floatProp ("alpha", 0))); // fade out
			tween.insert (0, new GoTween (trans, 0.1f, new GoTweenConfig ().scale (0.9f, false))); // scale to 90%
			tween.setOnCompleteHandler (tween1 => {
				AnimationDone(gameObj, trans, cg, visible);
			});
			tween.autoRemoveOnComplete = true;
			tween.play ();
		}
	}
	// Used after fade in or out animations are complete
	static void AnimationDone(GameObject gameObj, Transform trans, CanvasGroup cg, bool visible)
	{
		// set objects to their new visible state
		if (visible) {
			// These null checks cover a dialog destroyed while its tween ran, since destroyed
			// Unity objects compare equal to null.
			if (cg != null) {
				cg.interactable = true;
			}
		} else {
			if (gameObj != null) {
				gameObj.SetActive (false);
			}
			// reset values in case this object gets revived
			if (cg != null) {
				cg.interactable = true;
				cg.alpha = 1;
			}
			if (trans != null) {
				trans.localScale = Vector3.one;
			}

            // DialogManager learns of a hide only once the fade-out finishes, whereas a show calls
            // ShowDialog before animating.
            SceneSingleton<DialogManager>.instance.HideDialog(gameObj);
		}

	}
}
