/*
 * Fills a localized countdown label with the number of days until the daily rewards reset and a
 * color tag picked from that count. Awake caches the Text so that Start can use it.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardCountdownLabel : MonoBehaviour
{
    private const string redHex = "#ff0000ff";
    private const string greenHex = "#00ff00ff";

    private Text _label;

	private void Awake ()
    {
        _label = GetComponent<Text>();	
	}
	
	private void Start ()
    {
        int days = DailyRewardManager.instance.DaysUntilReset();
        // For example, 4 days gives greenHex, and 3 or fewer gives redHex.
        string color = days > 3 ? greenHex : redHex;
       
        var paramManager = _label.GetComponent<LocalizationParamsManager>();
        // Without a params manager, the label text is left untouched.
        if (paramManager != null)
        {
            paramManager.SetParameterValue("COLOR", color);
            paramManager.SetParameterValue("DAYS", days.ToString());
        }
	}
}
