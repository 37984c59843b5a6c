/*
 * Shows a "new" badge for one attire or perk item, and clears the item's new flag in BadgeManager
 * when the badge is disabled. The item's identifier comes from the parent AttirePanel or
 * PerkPanel; it is either looked up lazily or pushed in through the panel's set events, then
 * cached. BadgeManager change events decide visibility: the badge stays active only while the item
 * is new, an optional image takes the opposite state, and the animator jumps to a phase taken from
 * global time. Levelling up the matching perk also clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

public class NewBadge : MonoBehaviour
{
    [SerializeField]
    private BadgeManager.NewObjectCategory category;

    [SerializeField]
    private Image ImageToDisableWhenVisible;

    /// <summary>
    /// This stays null until the parent panel has a model; after that, GetIdentifier returns it
    /// without searching again.
    /// </summary>
    private string identifier;
    private Animator animator;

    private void Awake()
    {
        this.animator = this.GetComponent<Animator>();
    }

    void Start()
    {
        // For attire badges, listen for the attire being set
        if (category == BadgeManager.NewObjectCategory.Attire)
        {
            AttirePanel attirePanel = GetComponentInParent<AttirePanel>();
            if (attirePanel != null)
            {
                attirePanel.OnAttireSet += OnAttireSet;
            }
        }
        else if (category == BadgeManager.NewObjectCategory.Perk)
        {
            PerkPanel perkPanel = GetComponentInParent<PerkPanel>();
            if (perkPanel != null)
            {
                perkPanel.OnPerkSet += OnPerkSet;
            }
        }

        // Register for events
        Singleton<BadgeManager>.instance.OnNewObjectChanged += OnNewObjectChanged;
        Singleton<PerkManager>.instance.OnPerkLeveledUp += OnPerkLeveledUp;

        // Refresh to hide this alert if already not new
        if (GetIdentifier() != null)
        {
            // Applies the current new-state at start, so the badge of an item that was already
            // seen hides at once.
            OnNewObjectChanged(category, GetIdentifier());
        }
    }

    void OnDisable()
    {
        // Disabling the badge counts as seeing the item, so its new flag is cleared.
        RemoveBadge();
    }

    void OnPerkLeveledUp(Perk perk)
    {
        if (category == BadgeManager.NewObjectCategory.Perk && GetIdentifier() == perk.Identifier)
        {
            RemoveBadge();
        }
    }

    void OnDestroy()
    {
        Singleton<BadgeManager>.instance.OnNewObjectChanged -= OnNewObjectChanged;
        Singleton<PerkManager>.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
    }

    string GetIdentifier()
    {
        if (identifier != null) return identifier;

        // For attire badges, get identifier from the attire
        if (category == BadgeManager.NewObjectCategory.Attire)
        {
            AttirePanel attirePanel = GetComponentInParent<AttirePanel>();
            if (attirePanel != null)
            {
                Attire attire = attirePanel.Model() as Attire;
                if (attire != null)
                {
                    identifier = attire.identifier;
                    return identifier;
                }
            }
        }
        else if (category == BadgeManager.NewObjectCategory.Perk)
        {
            PerkPanel perkPanel = GetComponentInParent<PerkPanel>();
            if (perkPanel != null)
            {
                Perk perk = perkPanel.Perk;
                if (perk != null)
                {
                    identifier = perk.Identifier;
                    return identifier;
                }
            }
        }

        return null;
    }

    public void OnAttireSet(Attire attire)
    {
        // When the panel assigns a new model, the cached id is replaced and the visibility check
        // reruns with it.
        identifier = attire.identifier;
        OnNewObjectChanged(category, identifier);
    }

    public void OnPerkSet(Perk perk)
    {
        identifier = perk.Identifier;
        OnNewObjectChanged(category, identifier);
    }

    public void OnNewObjectChanged(BadgeManager.NewObjectCategory cat, string identifier)
    {
        // Events for other categories or other items are ignored.
        if ((cat == category) && GetIdentifier() == identifier)
        {
            gameObject.SetActive(Singleton<BadgeManager>.instance.IsNewObject(cat, identifier));

            if (ImageToDisableWhenVisible != null)
            {
                // The image is enabled exactly when the badge is hidden, and it is only written
                // when its state does not already match.
                if (ImageToDisableWhenVisible.enabled == this.gameObject.activeSelf)
                {
                    ImageToDisableWhenVisible.enabled = !this.gameObject.activeSelf;
                }
            }

            if (this.animator != null)
            {
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                // Restarts the current state at a phase taken from Time.time, so badges shown at
                // different moments pulse together. For example, a 2 s clip at time 5.5 s starts
                // at 1.5/2 = 0.75.
                animator.Play(info.fullPathHash, -1, Time.time%info.length / info.length);
            }
        }
    }

    public void RemoveBadge()
    {
        if (GetIdentifier() != null)
        {
            Singleton<BadgeManager>.instance.ClearNewObject(category, GetIdentifier());
        }
    }
}
