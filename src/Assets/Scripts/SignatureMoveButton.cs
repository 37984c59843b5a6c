/*
 * Drives the player's signature-move button. The button is interactable only when the special
 * cooldown has run out. A click uses the special and shows the damage dealt. A coroutine then
 * shows the remaining cooldown until it ends and restores the move name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Button))]
public class SignatureMoveButton : MonoBehaviour
{
    private Button button;
    private Text text;

    private Player player
    {
        get { return PlayerManager.instance.Player; }
    }

    void Awake()
    {
        button = GetComponent<Button>();
        text = GetComponentInChildren<Text>();
    }

    void Start()
    {
        ResetText();
    }

	void Update()
    {
        // Polled every frame, so interactability follows the cooldown without any event.
        button.interactable = player.SpecialCooldownRemaining() <= 0;
    }

    public void OnClick()
    {
        double damage = CombatManager.instance.UsePlayerSpecial();

        Debug.Log(BoostManager.instance.DebugDescription());

        text.text = string.Format("+{0} DAMAGE!", InventoryManager.instance.FormatValueString(damage));
        StartCoroutine(SignatureCountdown());
    }

    IEnumerator SignatureCountdown()
    {
        // Keeps the damage text visible for 2 s before the countdown replaces it.
        yield return new WaitForSeconds(2f);

        while (player.SpecialCooldownRemaining() > 0)
        {
            // The cast truncates, so 12.9 s remaining shows as 00:00:12.
            text.text = new System.TimeSpan(0, 0, (int)player.SpecialCooldownRemaining()).ToString();
            yield return new WaitForSeconds(0.2f);
        }

        ResetText();
    }

    void ResetText()
    {
        text.text = player.SignatureMoveName;
    }
}
