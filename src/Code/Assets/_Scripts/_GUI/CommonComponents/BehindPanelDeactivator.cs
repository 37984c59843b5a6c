using UnityEngine;

// This goes on the game object which gets hidden and shown during tab transitions
// So the pages behind don't stay visible while a tab panel is open

[RequireComponent(typeof(CanvasGroup))]
public class BehindPanelDeactivator : MonoBehaviour 
{
	CanvasGroup cGroup;
	TabButton[] buttons;
	
	void Start () 
	{
        cGroup = GetComponent<CanvasGroup>();
        
		// Listen for tab panels being shown or hidden
        buttons = BottomMenu.instance.GetComponentsInChildren<TabButton>();
        foreach (TabButton tab in buttons)
        {
            tab.OnAnimateOut += OnMenuWillAnimateOut;
            tab.OnAnimatedIn += OnMenuDidAnimateIn;
        }
        DialogManager.instance.OnDialogBlackoutChanged += BlackoutChanged;
    }

	void OnDestroy()
    {
		// DialogManager.instance may already be gone when this object is destroyed.
		if (DialogManager.instance != null)
        {
			DialogManager.instance.OnDialogBlackoutChanged -= BlackoutChanged;
		}
		if (buttons != null)
		{
			foreach (TabButton tab in buttons)
			{
				tab.OnAnimateOut -= OnMenuWillAnimateOut;
				tab.OnAnimatedIn -= OnMenuDidAnimateIn;
			}
		}
	}

	void BlackoutChanged(bool blackout, int overlays)
    {
		// Only when no tab is open, since an open tab has already hidden this panel and a blackout
		// ending must not show it again.
		if (BottomMenu.instance.ActiveTab () == BottomMenu.Tab.None) {
			cGroup.alpha = blackout ? 0 : 1;
		}
	}
	
	// Called when any bottom tab button will animate out
	void OnMenuWillAnimateOut()
    {
		// Make this panel visible again
		if (cGroup.alpha < 1.0f) {
            cGroup.alpha = 1.0f;
		}

	}
	
	// Called when any bottom tab button has animated in
	void OnMenuDidAnimateIn()
    {
		// Hide this panel while the tab panel covers it
		if (cGroup.alpha > 0.0f) {
            cGroup.alpha = 0.0f;
		}
	}
}
