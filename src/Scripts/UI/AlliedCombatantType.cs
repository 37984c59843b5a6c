/*
 * Sets an Image to the combatant-type icon of the teammate shown by the parent
 * AlliedCombatantPanel, greyed out on unhireable-grid panels. Start subscribes to three events,
 * and OnDestroy unsubscribes from them. A change of the panel's teammate always redraws. Unlock
 * and player-type events redraw only when they concern the shown teammate.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AlliedCombatantType : MonoBehaviour
{
    private Image image;
    private AlliedCombatantPanel owner;

    [SerializeField]
    private Material greyscale;

    private void Awake()
    {
        image = GetComponent<Image>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        owner.OnTeammateChanged += OnTeammateChanged;
        TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;
        PlayerManager.instance.OnPlayerCombatantTypeChanged += OnTeammateUnlocked;
        SetType();
    }

    private void OnDestroy()
    {
        owner.OnTeammateChanged -= OnTeammateChanged;
        TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
        PlayerManager.instance.OnPlayerCombatantTypeChanged -= OnTeammateUnlocked;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        SetType();
    }

    public void OnTeammateUnlocked(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            SetType();
        }
    }

    private void SetType()
    {
        if (owner.teammate == null)
        {
            // With no teammate, the brawler icon is used as the fallback.
            image.sprite = SpriteManager.instance.GetSprite("icon-type-brawler");
        }
        else
        {
            // Sprite keys are "icon-type-" followed by the type identifier.
            image.sprite = SpriteManager.instance.GetSprite("icon-type-" + owner.teammate.GetCombatantType().Identifier);
        }

        if (owner.location == AlliedCombatantPanel.Location.UnhireableGrid)
        {
            if (image.material != greyscale) image.material = greyscale;
        }
        else
        {
            // Any other location clears the material back to the default.
            image.material = null;
        }
    }
}
