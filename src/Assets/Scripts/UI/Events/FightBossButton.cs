/*
 * Button that challenges the boss. It deactivates itself until the guide has finished. Each frame
 * it picks a boss-only, circuit-boss or main-event label. Once per DPS_CHECK_INTERVAL, it
 * estimates whether the team can beat the boss in the allowed time and turns on the ImageSheen if
 * so.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Button), typeof(ImageSheen))]
public class FightBossButton : MonoBehaviour
{
    private ImageSheen _imageSheen;
    private I2.Loc.Localize _Text;

    private const float DPS_CHECK_INTERVAL = 1.0f;
    private float _lastDpsCheck;

    private static readonly string CIRCUIT_BOSS_LOC = "UI/Canvas/FightCircuitBoss";
    private static readonly string MAIN_EVENT_LOC = "UI/Canvas/EnterMainEvent";
    private static readonly string BOSS_ONLY_LOC = "UI/Canvas/EnterBossOnly";

    private void Start()
    {
        // Registers this button with GuideManager under its key.
        GuideManager.instance.SetComponentForKey("FightBossButton", this);
    }

    private void Awake()
    {
        _imageSheen = GetComponent<ImageSheen>();
    }

	void OnEnable ()
    {
        if (_Text == null)
        {
            // Looked up on the first enable and kept after that.
            _Text = this.GetComponentInChildren<I2.Loc.Localize>();
        }

        UpdateText();
    }

    void UpdateText()
    {
        if (CombatManager.instance.BossOnlyActive())
        {
            _Text.GetComponent<I2.Loc.Localize>().SetTerm(BOSS_ONLY_LOC);
        }
        else
        {
            Encounter enc = OpponentManager.instance.GetCurrentEncounter();
            if (enc != null && enc.IsCircuitBoss)
            {
                _Text.GetComponent<I2.Loc.Localize>().SetTerm(CIRCUIT_BOSS_LOC);
            }
            else
            {
                _Text.GetComponent<I2.Loc.Localize>().SetTerm(MAIN_EVENT_LOC);
            }
        }
    }



    void Update ()
    {
        if (!GuideManager.instance.HasGuideFinished())
        {
            // Once deactivated, Update stops, and nothing in this class turns the button back on.
            this.gameObject.SetActive(false);
            return;
        }

        UpdateText();      

        // Uses scaled time. _lastDpsCheck starts at 0, so the first check runs once Time.time
        // reaches 1.
        if(Time.time >= _lastDpsCheck + DPS_CHECK_INTERVAL)
        {
            _lastDpsCheck = Time.time;
            double teammateDPS = CombatManager.instance.GetTeamDPS() * ConfigManager.instance.BossDifficultyTeammateDPSMultiplier;
            double playerDPS = CombatManager.instance.GetPlayerEstimatedDPS();
            // Total damage expected in the allowed time. For example, 30 s × (80 + 20) DPS = 3000
            // damage.
            double damage = CombatManager.instance.TimeToDefeatBoss() * (teammateDPS + playerDPS);
            var opp = OpponentManager.instance.CurrentBoss;
            double baseHP = opp.TotalHealth;
            double hp = baseHP * ConfigManager.instance.BossDifficultyBossHPMultipler;
            // Ties count as beatable. For example, 3000 damage against 2500 HP × 1.2 = 3000 lights
            // the sheen.
            bool good = damage >= hp;

            _imageSheen.enabled = good;
        }
    }

    public void OnClick()
    {
        OpponentManager.instance.ChallengeBoss();
    }
}
