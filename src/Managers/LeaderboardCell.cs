/*
 * Displays one leaderboard row: rank and name, the score shown as a stage number, and a background
 * sprite. Only the local player's row, matched by backend player ID, checks its entry each frame
 * and redraws the score when it changes.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCell : MonoBehaviour
{
    [SerializeField] Text nameText;
    [SerializeField] Text stageText;
    [SerializeField] Image backgroundImage;
    [SerializeField] Sprite youBg;
    [SerializeField] Sprite darkBg;
    [SerializeField] Sprite lightBg;

    public LiveEventEntry entryData;

    private double prevScore;

    public LeaderboardCell()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (entryData != null && entryData.playerId == BackendManager.instance.playfabID)
        {
            if (entryData.score != prevScore)
            {
                SetScore();
            }
        }
    }

    private void SetScore()
    {
        prevScore = entryData.score;
        // The displayed stage is score plus one, so a score of 41 shows as 42, wrapped in a white
        // color tag.
        stageText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE", string.Format("<color=white>{0}</color>", InventoryManager.instance.FormatValueString(entryData.score + 1)));
    }


    public void SetEntryData(LiveEventEntry entryData, int rank)
    {
        this.entryData = entryData;

        string name;
        // A missing tag dictionary or a missing "name" key falls back to the placeholder name.
        if (entryData.tags == null || !entryData.tags.TryGetValue("name", out name))
            name = "???????";
        nameText.text = string.Format("<color=#00c8ec>{0}.</color> {1}", rank, name);

        SetScore();

        if (entryData.playerId == BackendManager.instance.playfabID)
        {
            backgroundImage.sprite = youBg;
        }
        else
        {
            // Other rows alternate by rank: even ranks use the light sprite and odd ranks the dark
            // one.
            backgroundImage.sprite = (rank % 2 == 0) ? lightBg : darkBg;
        }
    }
}
