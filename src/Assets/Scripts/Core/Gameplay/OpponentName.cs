/*
 * Keeps a Text's localization term set to the current opponent's name term. It updates on every
 * opponent change between Start and OnDestroy.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class OpponentName : MonoBehaviour
{
    private Text text;

    private void Awake()
    {
        this.text = GetComponent<Text>();
    }

    // Use this for initialization
    void Start()
    {
        OpponentManager.instance.OnOpponentChanged += SetText;
        SetText(OpponentManager.instance.CurrentOpponent);
    }

    private void OnDestroy()
    {
        OpponentManager.instance.OnOpponentChanged -= SetText;
    }

    private void SetText(Opponent opponent)
    {
        // This swaps the term on the Localize component beside the Text rather than writing the
        // text directly, so that component must be present.
        text.GetComponent<I2.Loc.Localize>().SetTerm(opponent.GetNameTerm());
    }
}
