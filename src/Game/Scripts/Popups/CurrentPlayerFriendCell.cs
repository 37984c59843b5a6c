/*
 * Fills a friend-list cell with the local player's own data. The name, type icon, highest stage,
 * optional signature move and profile photo are each written on every Refresh.
 */
using System.Globalization;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

public class CurrentPlayerFriendCell : FriendCell
{

  public override void Refresh()
  {
    // Display name
    Player player = PlayerManager.instance.Player;
    // The social-login full name is preferred only when logged in and non-null; otherwise the
    // saved player name is used.
    if (Facebook.Unity.FB.IsLoggedIn && FacebookManager.instance.PlayerFullName() != null)
    {
      _friendName.text = FacebookManager.instance.PlayerFullName();
    }
    else
    {
      _friendName.text = player.Name;
    }

    // Display wrestler type
    _wrestlerTypeIcon.sprite = SpriteManager.instance.GetSprite(string.Format("icon-type-{0}", player.CombatantTypeId));

    // Display current stage
    currentStage = (int)System.Math.Round(AchievementManager.instance.GetRecord("highest_stage"));
    _currentStageLabel.text = currentStage.ToString(CultureInfo.InvariantCulture);

    // Display signature move
    if (_specialMoveLabel != null)
    {
      _specialMoveLabel.text = player.SignatureMoveName;
    }

    // Display profile picture
    Sprite profilePicture = FacebookManager.instance.PlayerProfilePhoto();
    if (profilePicture != null)
    {
      _profilePicture.sprite = profilePicture;
      _profilePicture.gameObject.SetActive(true);
    }
    else
    {
      // With no profile photo, the picture object is hidden rather than left showing an old
      // sprite.
      _profilePicture.gameObject.SetActive(false);
    }
  }
}
