using UnityEngine.UI;
using UnityEngine;

//------------------------------------------------------
// Functions for the tutorial skip button, not really part of the tutorial
public class TutorialSkipper : MonoBehaviour 
{
	bool m_TutorialEnabled = true;

	/// <summary>
	/// Destroy is deferred to the end of the frame, so the rest of Start still runs on this object.
	/// </summary>
	void Start()
	{
		Destroy(gameObject);
		m_TutorialEnabled = false;

		// If tutorial skipped, get rid of the UI
		if (GuideManager.instance.IsTutorialSkipped() || GuideManager.instance.HasGuideFinished())
		{
			Destroy(gameObject);
			m_TutorialEnabled = false;
		}

		if (m_TutorialEnabled)
		{
			GetComponent<Canvas>().enabled = true;
		}
	}
		
	public void SkipTutorialClicked()
	{
	}

	public void PlayTutorialClicked()
	{
		Destroy( gameObject );

		m_TutorialEnabled = false;
	}
}
