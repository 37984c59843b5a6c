/*
 * Displays one friend row in a list. Setup stores a FriendData, and Refresh fills the name, stage,
 * type icon, signature move and photo from its tags and info. Refresh then shows or hides the
 * buttons according to the status string. The button handlers forward to FriendManager and
 * AnalyticsManager using the stored friend id. CompareTo orders cells by the stage parsed during
 * Refresh, highest first, which the list uses to assign rankings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

public class FriendCell : MonoBehaviour, IComparable
{
    [SerializeField] private Button _addButton;
    [SerializeField] private Button _removeButton;
    [SerializeField] private Button _sendGiftButton;
    [SerializeField] private Button _receiveGiftButton;
    [SerializeField] protected Text _friendName;
    [SerializeField] protected Text _currentStageLabel;
    [SerializeField] protected Image _wrestlerTypeIcon;
    [SerializeField] protected Text _currentRankingLabel;
    [SerializeField] protected Text _specialMoveLabel;
    [SerializeField] protected Image _profilePicture;

    /// <summary>
    /// Set by Setup; Refresh, id and every button handler read it.
    /// </summary>
    private FriendData _friendData;

    /// <summary>
    /// Stage parsed from the "stage" tag in Refresh and read by CompareTo. It keeps its previous
    /// value when the tags are null.
    /// </summary>
    protected int currentStage;

    const string CURRENT_STAGE_KEY = "current_stage";
    const string WRESTLER_TYPE_KEY = "wrestler_type";

    public string id
    {
        // Null until Setup runs; FriendDialog matches this value against updated friend ids.
        get { return _friendData == null ? null : _friendData.friendId;  }
    }

    public void Setup(FriendData friendData)
    {
        _friendData = friendData;
        Refresh();
    }

    public virtual void Refresh()
    {
        // Fallback values used when a tag is missing; for example, with no "combatant_type" tag
        // the icon sprite key becomes "icon-type-technician".
        string name = "????";
        string currentStageString = "0";
        string wrestlerTypeString = "technician";
        string specialMoveString = string.Empty;

        if (_friendData.tags != null)
        {
            string tagValue;
            if (_friendData.tags.TryGetValue("name", out tagValue)) name = tagValue;
            if (_friendData.tags.TryGetValue("combatant_type", out tagValue)) wrestlerTypeString = tagValue;
            if (_friendData.tags.TryGetValue("stage", out tagValue)) currentStageString = tagValue;
            if (_friendData.tags.TryGetValue("signature_move", out tagValue)) specialMoveString = tagValue;

            // A missing or non-numeric stage makes TryParse write 0, so such friends sort among
            // the lowest.
            int.TryParse(currentStageString, out currentStage);
        }
        else
        {
            Debug.LogWarning("Friend tags for id " + _friendData.friendId + " are null", this);
        }

        if (_currentStageLabel != null)
        {
            _currentStageLabel.text = currentStageString;
        }

        if (_wrestlerTypeIcon != null)
        {
            _wrestlerTypeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}", wrestlerTypeString));
        }

        if (_specialMoveLabel != null)
        {
            _specialMoveLabel.text = specialMoveString;
        }

        // A full name from the linked Facebook info takes precedence over the "name" tag.
        if (_friendData.friendInfo != null && _friendData.friendInfo.FacebookInfo != null && _friendData.friendInfo.FacebookInfo.FullName != null)
        {
            _friendName.text = _friendData.friendInfo.FacebookInfo.FullName;
        }
        else
        {
            _friendName.text = name;
        }

        if (_friendData.profilePhoto != null)
        {
            _profilePicture.sprite = _friendData.profilePhoto;
            _profilePicture.gameObject.SetActive(true);
        }
        else
        {
            _profilePicture.gameObject.SetActive(false);
        }

        // Statuses "t" and "s" show an enabled add button, and "y" shows it disabled. "t" and "y"
        // also show the remove button. "f" and "a" hide both and show the stage group and type
        // icon instead. Both gift buttons are hidden in every listed case, and any other status
        // leaves visibility unchanged.
        switch (_friendData.status)
        {
            case "t":
                _addButton.gameObject.SetActive(true);
                _addButton.interactable = true;
                _removeButton.gameObject.SetActive(true);
                _sendGiftButton.gameObject.SetActive(false);
                _receiveGiftButton.gameObject.SetActive(false);
                // Uses the label's parent so the whole stage group hides, not just its text.
                _currentStageLabel.transform.parent.gameObject.SetActive(false);
                _wrestlerTypeIcon.gameObject.SetActive(false);
                break;

            case "y":
                _addButton.gameObject.SetActive(true);
                _addButton.interactable = false;
                _removeButton.gameObject.SetActive(true);
                _sendGiftButton.gameObject.SetActive(false);
                _receiveGiftButton.gameObject.SetActive(false);
                _currentStageLabel.transform.parent.gameObject.SetActive(false);
                _wrestlerTypeIcon.gameObject.SetActive(false);
                break;

            case "f":
                _addButton.gameObject.SetActive(false);
                _addButton.interactable = false;
                _removeButton.gameObject.SetActive(false);
                _sendGiftButton.gameObject.SetActive(false);
                _receiveGiftButton.gameObject.SetActive(false);
                _currentStageLabel.transform.parent.gameObject.SetActive(true);
                _wrestlerTypeIcon.gameObject.SetActive(true);
                break;

            case "a":
                _addButton.gameObject.SetActive(false);
                _addButton.interactable = false;
                _removeButton.gameObject.SetActive(false);
                _sendGiftButton.gameObject.SetActive(false);
                _receiveGiftButton.gameObject.SetActive(false);
                _currentStageLabel.transform.parent.gameObject.SetActive(true);
                _wrestlerTypeIcon.gameObject.SetActive(true);
                break;

            case "s":
                _addButton.gameObject.SetActive(true);
                _addButton.interactable = true;
                _removeButton.gameObject.SetActive(false);
                _sendGiftButton.gameObject.SetActive(false);
                _receiveGiftButton.gameObject.SetActive(false);
                _currentStageLabel.transform.parent.gameObject.SetActive(false);
                _wrestlerTypeIcon.gameObject.SetActive(false);
                break;
        }
    }

    public void OnAddButtonClicked()
    {
        // Matches the statuses that show an enabled add button: "t" accepts a pending request, and
        // "s" queues a new friend add.
        switch (_friendData.status)
        {
            case "t":
                FriendManager.instance.AcceptFriend(_friendData.friendId, (result) => 
                    { 
                        if (!result)
                        {
                            // A failure is only logged; the cell is not refreshed here.
                            EditorLog.LogWarning("Accept friend request failed");
                        }
                    }
                );
                break;

            case "s":
                EditorLog.Log("Adding suggested friend " + _friendData.friendId);                
                FriendManager.instance.QueueAddFriend(_friendData);
                break;

            default:
                EditorLog.LogWarning("Adding this friend shouldn't be possible now");
                break;
        }
    }

    public void OnRemoveButtonClicked()
    {
        // The null callback means the result is not observed here.
        FriendManager.instance.RemoveFriend(_friendData.friendId, null);
    }

    public void OnSendGift()
    {        
        FriendManager.instance.SendBoostToFriend(_friendData.friendId);
        // Recorded as a count of one, the same event that gift-all reports with its total.
        AnalyticsManager.instance.TagEvent("Boost Sent", new System.Collections.Generic.Dictionary<string, object>{{"Count", 1}});
    }

    public void OnReceiveGift()
    {        
        FriendManager.instance.AcceptBoost(_friendData.friendId);
        AnalyticsManager.instance.TagEvent("Boost Accepted", new System.Collections.Generic.Dictionary<string, object>{{"Count", 1}});
    }

    public void SetRanking(int ranking)
    {
        // For example, ranking 3 shows as "3.".
        _currentRankingLabel.text = string.Format("{0}.", ranking);
    }

    int IComparable.CompareTo(object obj)
    {
        // The as cast yields null for anything that is not a FriendCell; such objects get 1, which
        // places this cell after them.
        FriendCell other = obj as FriendCell;

        if (other == this)
        {
            return 0;
        }
        else if (other == null)
        {
            return 1;
        }

        // The arguments are reversed to sort in descending order. With this stage 8 and the other
        // stage 3, 3.CompareTo(8) gives -1, so the stage-8 cell sorts first.
        return other.currentStage.CompareTo(this.currentStage);
    }
}
