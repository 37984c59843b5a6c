/*
 * Builds and maintains the friends list screen. Start shows the player's friend code when logged
 * in, subscribes to FriendManager's list and info events and builds the list once; OnDestroy
 * removes those subscriptions. Each list update destroys the existing cells and creates one per
 * friend plus one for the current player. It then sorts them by stage and assigns rankings in that
 * order. Bulk gift and collect, Facebook login or sharing, and the invite dialog are driven from
 * here, and RefreshButtons runs on every update to enable the right buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Models;
using PlayFab;

public class FriendDialog : MonoBehaviour
{
    [SerializeField] private Text _friendCodeText;
    [SerializeField] private GameObject _friendCellPrefab;
    [SerializeField] private GameObject _currentPlayerFriendCellPrefab;
    [SerializeField] private RectTransform _friendCellArea;
    [SerializeField] private Button _acceptAllButton;
    [SerializeField] private Button _giftAllButton;
    [SerializeField] private Button _shareOnFacebookButton;
    [SerializeField] private Button _logIntoFacebookButton;
    [SerializeField] private Button _friendCodeInviteButton;

    /// <summary>
    /// Cells in display order after sorting; rebuilt on each list update and searched by id on info
    /// updates.
    /// </summary>
    List<FriendCell> _friendCells = new List<FriendCell>();

    void Start()
    {
        if (BackendManager.instance.loggedIn)
        {
            _friendCodeText.transform.parent.gameObject.SetActive(true);

            var localizeParams = _friendCodeText.GetComponent<LocalizationParamsManager>();
            if (localizeParams != null)
            {
                // The code is wrapped in a white color tag before being passed as the CODE
                // parameter, so only the code is colored within the localized sentence.
                string friendCodeString = string.Format("<color={0}>{1}</color>", "#ffffff", FriendManager.instance.friendCode);
                localizeParams.SetParameterValue("CODE", friendCodeString, true);
            }
            else
            {
                // Without a parameter manager, the label shows only the bare code.
                _friendCodeText.text = FriendManager.instance.friendCode;
            }
        }
        else
        {
            _friendCodeText.transform.parent.gameObject.SetActive(false);
        }

        FriendManager.instance.OnFriendListUpdated += OnFriendListUpdated;
        FriendManager.instance.OnFriendInfoUpdated += OnFriendInfoUpdated;

        // Builds the list immediately from whatever FriendManager already holds rather than
        // waiting for the first event.
        OnFriendListUpdated(true);
    }

    void OnEnable()
    {
        if (BackendManager.instance.loggedIn)
        {
            // Asks FriendManager to reload on each enable; the results arrive through the
            // subscribed events.
            FriendManager.instance.Refresh();
            _friendCells.Sort();
        }
    }

    void OnDestroy()
    {
        FriendManager.instance.OnFriendListUpdated -= OnFriendListUpdated;
        FriendManager.instance.OnFriendInfoUpdated -= OnFriendInfoUpdated;
    }

    public void OnFriendListUpdated(bool success)
    {
        RefreshButtons();

        _friendCells.Clear();
        // Runs backward by index and removes only children that carry a FriendCell, so other
        // children of the area stay.
        for (int i = _friendCellArea.childCount - 1; i >= 0; i--)
        {
            if (_friendCellArea.GetChild(i).GetComponent<FriendCell>() != null)
            {
                Destroy(_friendCellArea.GetChild(i).gameObject);
            }
        }

        // Create FriendCell for all friends
        foreach (FriendData friendData in FriendManager.instance.allFriends.Values)
        {
            // Instantiated without a parent; cells are parented after sorting below.
            var friendGO = Instantiate(_friendCellPrefab);
            var friendCell = friendGO.GetComponent<FriendCell>();
            friendCell.Setup(friendData);

            _friendCells.Add(friendCell);
        }

        // Create FriendCell for current player
        bool showCurrentPlayer = true;
        if (showCurrentPlayer && _currentPlayerFriendCellPrefab != null)
        {
            var currentPlayerCellGO = Instantiate(_currentPlayerFriendCellPrefab);
            var currentPlayerCell = currentPlayerCellGO.GetComponent<CurrentPlayerFriendCell>();
            // Filled through Refresh alone, with no Setup call.
            currentPlayerCell.Refresh();

            _friendCells.Add(currentPlayerCell);
        }

        // Sorting uses FriendCell's CompareTo, highest stage first. For example, stages 7, 3 and 5
        // get ranks 1 (stage 7), 2 (stage 5) and 3 (stage 3).
        _friendCells.Sort();

        for (int i = 0; i < _friendCells.Count; i++)
        {
            FriendCell cell = _friendCells[i];
            cell.SetRanking(i + 1);
            // Passing false keeps each prefab's local layout values. Each cell is appended as the
            // last child in turn, so child order follows the sorted order.
            cell.transform.SetParent(_friendCellArea, false);
        }
    }

    public void OnFriendInfoUpdated(string friendId)
    {
        RefreshButtons();

        for (int i = 0; i < _friendCells.Count; i++)
        {
            // Only the first matching cell is refreshed; when nothing matches, a warning is
            // logged.
            if (_friendCells[i].id == friendId)
            {
                _friendCells[i].Refresh();
                return;
            }
        }

        Debug.LogWarning("Unknown friend id: " + friendId, this);
    }

    public void RefreshButtons()
    {
        bool giftAllActive = false;
        bool collectAllActive = false;
        foreach (FriendData friendData in FriendManager.instance.allFriends.Values)
        {
            // Gift-all is enabled if any friend has status "f", the same status OnGiftAllClicked
            // sends boosts to.
            if (friendData.status == "f")
            {
                giftAllActive = true;
            }

            if (FriendManager.instance.BoostAvailable(friendData.friendId))
            {
                collectAllActive = true;
            }
        }

        _giftAllButton.interactable = giftAllActive;
        _acceptAllButton.interactable = collectAllActive;
        
        bool loggedIn = BackendManager.instance.loggedIn;
        // Both the Facebook button and the friend-code invite require a backend login.
        _logIntoFacebookButton.interactable = loggedIn;
        _friendCodeInviteButton.interactable = loggedIn;
        
        // The same button either connects to Facebook or, once connected, shares the friend code,
        // and its label term changes to match.
        if (FacebookManager.instance.IsLoggedInToFacebook())
        {
            _logIntoFacebookButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Friends/Button/InviteFacebookFriends");
        }
        else
        {
            _logIntoFacebookButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Friends/Button/FacebookConnect");
        }
    }

    public void OnGiftAllClicked()
    {        
        int boostsSent = 0;
        foreach (FriendData friendData in FriendManager.instance.allFriends.Values)
        {
            if (friendData.status == "f")
            {
                FriendManager.instance.SendBoostToFriend(friendData.friendId);
                boostsSent++;
            }
        }

        // The event is sent even when no friend qualified, with Count 0.
        AnalyticsManager.instance.TagEvent("Boost Sent", new System.Collections.Generic.Dictionary<string, object>{{"Count", boostsSent}});
    }

    public void OnCollectAllClicked()
    {
        int boostsAccepted = 0;
        foreach (FriendData friendData in FriendManager.instance.allFriends.Values)
        {
            if (FriendManager.instance.BoostAvailable(friendData.friendId))
            {
                FriendManager.instance.AcceptBoost(friendData.friendId);
                boostsAccepted++;
            }
        }

        AnalyticsManager.instance.TagEvent("Boost Accepted", new System.Collections.Generic.Dictionary<string, object>{{"Count", boostsAccepted}});
    }

    public void OnFacebookClicked()
    {
        if (FacebookManager.instance.IsLoggedInToFacebook())
        {
            OnShareFriendCodeOnFacebookClicked();
        }
        else
        {
            // After the login attempt, public info and the buttons are refreshed whether it
            // succeeded or not.
            FacebookManager.instance.LoginToFacebook((result, error, accessToken) =>
                {
                    GameManager.instance.UpdatePublicInfo();
                    RefreshButtons();

                    // If the Facebook account is already linked elsewhere and no "unlinkFBError"
                    // preference exists, the access token is saved to PlayerPrefs and "ClearScene"
                    // is loaded. If the preference is present, only a warning is logged.
                    if (error != null && error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                    {
                        if (PlayerPrefs.HasKey("unlinkFBError"))
                        {
                            Debug.LogWarning("Generic dialog and helpshift not implemented. Cannot unlink Facebook account.");
                        }
                        else
                        {
                            Debug.LogWarning("Generic dialog not implemented. Unlinking facebook and reseting...");
                        
                            PlayerPrefs.SetString("unlinkFacebookToken", accessToken);
                            PlayerPrefs.Save();
                            SceneManager.LoadScene("ClearScene");
                        }
                    }
                }
            );
        }
    }

    public void OnShareFriendCodeOnFacebookClicked()
    {
        // The {[FRIEND_CODE]} placeholder in the localized text is replaced with the player's
        // friend code.
        string facebookMessage = LocalizationManager.GetTermTranslation("Dialogs/Friends/FacebookShare").Replace("{[FRIEND_CODE]}", FriendManager.instance.friendCode);
        Debug.Log("Sharing message on facebook : " + facebookMessage);

        // The share result is ignored.
        FacebookManager.instance.ShareToFacebook(ConfigManager.instance.FacebookShareUrl, facebookMessage, (result) =>
            {

            }
        );
    }

    public void OnFriendCodeInviteButtonClicked()
    {
        // Searches addFriendDialog and its parents, inactive ones included, and shows the first
        // GenericDialog found.
        GameController.instance.addFriendDialog.GetComponentsInParent<GenericDialog>(true)[0].SetDialogVisible(true);
    }
}
