/*
 * Runs a three-step ratings prompt. It always starts at "are you enjoying" each time it is
 * enabled. Yes there leads to a request to review the game, and No leads to a request for
 * feedback. In the review step, Yes opens the system rating. In the feedback step, Yes opens a
 * support email. Any answer in those two steps closes the dialog. Each closing answer tags one
 * analytics event with whether the player took action and whether they said they enjoyed the game.
 */
using I2.Loc;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RatingsPrompt : MonoBehaviour
{

    [Serializable]
    public struct DialogState
    {
        public GameObject gameObject;

        [TermsPopup]
        public string noButtonTerm;

        [TermsPopup]
        public string yesButtonTerm;


        public bool IsShowing()
        {
            // Uses activeSelf, and SetState leaves exactly one page active, so the click handlers
            // can tell which step is current.
            return gameObject.activeSelf;
        }
    }

    [SerializeField]
    private Localize _noButtonText;

    [SerializeField]
    private Localize _yesButtonText;

    [SerializeField]
    private DialogState _areYouEnjoying;

    [SerializeField]
    private DialogState _reviewGame;

    [SerializeField]
    private DialogState _leaveFeedback;

    private GenericDialog _dialog = null;


    void Awake()
    {
        _dialog = GetComponentInParent<GenericDialog>();
    }

    void OnEnable()
    {
        SetState(_areYouEnjoying);
    }

    void SetState(DialogState state)
    {
        // All pages are hidden first so a page left active earlier cannot stay visible beside the
        // new one.
        _areYouEnjoying.gameObject.SetActive(false);
        _reviewGame.gameObject.SetActive(false);
        _leaveFeedback.gameObject.SetActive(false);

        state.gameObject.SetActive(true);

        // The two buttons are shared by every page, so their labels are switched to the new page's
        // terms.
        _noButtonText.SetTerm(state.noButtonTerm);
        _yesButtonText.SetTerm(state.yesButtonTerm);
    }



    public void OnNoClicked()
    {
        if (_areYouEnjoying.IsShowing())
        {
            SetState(_leaveFeedback);
        }
        else if (_reviewGame.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed",
                new Dictionary<string, object>() { { "Result", "Declined" }, { "Enjoying Game", "True" } });
            _dialog.SetDialogVisible(false);
        }
        else if (_leaveFeedback.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed",
                new Dictionary<string, object>() { { "Result", "Declined" }, { "Enjoying Game", "False" } });
            _dialog.SetDialogVisible(false);
        }
    }

    public void OnYesClicked()
    {
        if (_areYouEnjoying.IsShowing())
        {
            SetState(_reviewGame);
            // Returns at once so the newly shown review page is not handled as the current one in
            // the same click.
            return;
        }
        else if (_reviewGame.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed",
                new Dictionary<string, object>() { { "Result", "Took Action" }, { "Enjoying Game", "True" } });
            SceneSingleton<RatingsPromptManager>.instance.SendToSystemRating();
            _dialog.SetDialogVisible(false);
        }
        else if (_leaveFeedback.IsShowing())
        {
            Singleton<AnalyticsManager>.instance.TagEvent("Ratings Prompt Dismissed",
                new Dictionary<string, object>() { { "Result", "Took Action" }, { "Enjoying Game", "False" } });
            SceneSingleton<RatingsPromptManager>.instance.EmailSupportFeedback();
            _dialog.SetDialogVisible(false);
        }
    }
}
