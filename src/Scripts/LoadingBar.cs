/*
 * Shows load progress from the parent LoadingScene. The bar subscribes to the scene's progress
 * event in Start and unsubscribes in OnDestroy. Each update fills the Image by the 0–1 value and
 * passes it to the text's localization PROGRESS parameter.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LoadingBar : MonoBehaviour
{
	private LoadingScene owner;
	private Image image;
	[SerializeField] private Text loadingText;

	void Awake ()
	{
		owner = GetComponentInParent< LoadingScene >();
		image = GetComponent< Image >();
	}

	void Start ()
	{
		owner.OnLoadProgressChanged += UpdateProgress;
		UpdateProgress( 0f );
	}

	void OnDestroy ()
	{
		owner.OnLoadProgressChanged -= UpdateProgress;
	}

	public void UpdateProgress ( float loadProgress )
	{
		image.fillAmount = loadProgress;
		// The "P0" format gives a whole-number percentage, for example 0.456 becomes 46 %.
		loadingText.GetComponent< I2.Loc.LocalizationParamsManager >().SetParameterValue( "PROGRESS", loadProgress.ToString( "P0" ), true );
	}
} 
