/*
 * Drives a teammate's fragment progress UI: the fill bar and its count, a plain fragment count,
 * and an upgrade icon. The icon signals either enough fragments for the next grade or a perk that
 * can be bought. Events from the parent TeammatePanel, TeammateManager and PerkManager only set a
 * flag through Refresh, and LateUpdate then runs RealRefresh once, so several events in one frame
 * cost a single redraw. After an upgrade, the TeammateUpgraded coroutine animates the bar draining
 * before it requests that redraw. Fragment counts come from the panel's teammateState when it has
 * one, otherwise from the teammate.
 */
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class TeammateFragments : MonoBehaviour
{
    /// <summary>
    /// When true, each enable asks for a redraw, so counts that changed while hidden show up at
    /// once.
    /// </summary>
    [SerializeField]
    private bool refreshUIOnEnable = true;
    [SerializeField]
    private Text fillText;
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    private Text fragmentText;
    [SerializeField]
    private Image fragmentIcon;
    [SerializeField]
    private Animator upgradeIcon;
    [SerializeField]
    private Image fragmentUpgradeIcon;
    [SerializeField]
    private Image perkUpgradeIcon;

    private ImageSheen fillSheen;
    private TeammatePanel owner;
    /// <summary>
    /// Pending-redraw flag, set by Refresh and cleared by LateUpdate.
    /// </summary>
    private bool refresh;

    private void Awake()
    {
        if (owner == null)
        {
            owner = GetComponentInParent<TeammatePanel>();
        }

        fillSheen = fillImage.GetComponent<ImageSheen>();
    }

    private void OnEnable()
    {
        if (refreshUIOnEnable)
        {
            Refresh();
        }
    }

    private void Start()
    {
        owner.OnTeammateChanged += OnTeammateChanged;
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
        TeammateManager.instance.OnTeammateAddedFragments += OnTeammateAddFragments;
        PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;
        OnTeammateChanged(owner.teammate);
    }

    private void Update()
    {
        // Fires the sheen once per interval, on the frame in which Time.time passes a multiple of
        // it; e.g. interval 3, time 6.01 and deltaTime 0.02 give remainder 0.01 < 0.02.
        if (fillSheen != null && fillSheen.isActiveAndEnabled && Time.time % fillSheen.interval < Time.deltaTime)
        {
            fillSheen.PerformSheen();
        }
    }

    private void LateUpdate()
    {
        if (refresh)
        {
            refresh = false;
            RealRefresh();
        }
    }

    private void OnDestroy()
    {
        if (owner != null)
        {
            owner.OnTeammateChanged -= OnTeammateChanged;
        }

        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
        TeammateManager.instance.OnTeammateAddedFragments -= OnTeammateAddFragments;
        PerkManager.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
    }

    public void OnPerkLeveledUp(Perk perk)
    {
        Refresh();
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        if (teammate != null)
        {
            Refresh();
        }
    }

    public void OnTeammateUpgrade(IAlliedCombatant teammate)
    {
        // The drain animation runs only while this component is active and enabled, since Unity
        // cannot start coroutines on an inactive object.
        if (owner.teammate == teammate && isActiveAndEnabled)
        {
            StartCoroutine(TeammateUpgraded());
        }
    }

    public void OnTeammateAddFragments(IAlliedCombatant teammate, int count)
    {
        if (owner.teammate == teammate)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Drains the fragment bar after the teammate has been upgraded
    /// </summary>
    public IEnumerator TeammateUpgraded()
    {
        Teammate teammate = (Teammate) owner.teammate;
        int fragments = owner.teammateState == null ? teammate.Fragments : owner.teammateState.Fragments;
        // At max grade there is no next requirement, so the bar is shown full with the bare count.
        if (teammate.Grade == ConfigManager.instance.MaxGrade())
        {
            fillText.text = string.Format("{0}", InventoryManager.instance.FormatValueString(fragments));
            fillImage.fillAmount = 1.0f;
        }
        else
        {
            int nextRequirement = teammate.FragmentsForNextGrade();
            float fractionOwned = fragments / (float)nextRequirement;
            // Drains over 12 frames, from a full bar down to the new fraction, while the count
            // falls from fragments plus the previous grade's cost back to fragments; e.g. previous
            // cost 10, fragments 2 and next 20: the count drops from 12 by about 0.83 per frame to
            // 2, and the bar drops from 1 by 0.075 per frame to 0.1.
            float tickCount = 12;
            float tickDecrement = teammate.FragmentsForPreviousGrade() / tickCount;
            float displayFragmentCount = fragments + teammate.FragmentsForPreviousGrade();
            float barDecrement = (1.0f - fractionOwned) / tickCount;
            float barFill = 1.0f;
            fillText.text = string.Format("{0} / {1}", IdleEngine.Helpers.StringFormatter.FormatValueString(displayFragmentCount), IdleEngine.Helpers.StringFormatter.FormatValueString(nextRequirement));
            for (int i = 0; i < tickCount; i++)
            {
                yield return null;

                barFill -= barDecrement;
                displayFragmentCount -= tickDecrement;
                fillText.text = string.Format("{0} / {1}", IdleEngine.Helpers.StringFormatter.FormatValueString(displayFragmentCount), IdleEngine.Helpers.StringFormatter.FormatValueString(nextRequirement));
                fillImage.fillAmount = barFill;
            }

            // Show the upgrade popup if we're within that dialog
            SuperstarDetailDialog detailDialog = GetComponentInParent<SuperstarDetailDialog>();
            if (detailDialog != null)
            {
                detailDialog.ShowEpicUpgrade();
            }
        }
        // The final redraw replaces the animated values with exact ones on the next LateUpdate.
        Refresh();
    }

    private void Refresh()
    {
        refresh = true;
    }

    public void RealRefresh()
    {
        // If we're in the package preview dialog and the teammate has already been upgraded, hide the fragment counts (Fixes a visual bug with the counts and pieces flying to the Teammate tab when the package is opened)
        if (owner != null && owner.location == AlliedCombatantPanel.Location.PackagePreview)
        {
            // A missing teammateState is treated the same as an already graded teammate here.
            if (owner.teammateState == null || owner.teammateState.Grade > 0)
            {
                if (gameObject.activeSelf) gameObject.SetActive(false);
                return;
            }
        }

        Teammate teammate = (Teammate)owner.teammate;
        int fragments = owner.teammateState == null ? teammate.Fragments : owner.teammateState.Fragments;

        bool showSheen = false;
        bool refreshPerkUpgradeIcon = true;
        // The count text is kept visible exactly when the fill image is.
        if (fillText.gameObject.activeSelf != fillImage.gameObject.activeSelf) fillText.gameObject.SetActive(fillImage.gameObject.activeSelf);
        // When the bar is hidden, the plain fragment count is shown instead if present, and no
        // upgrade cue is computed, so the upgrade icon ends up hidden.
        if (fillImage.gameObject.activeSelf)
        {
            if (teammate.Grade == ConfigManager.instance.MaxGrade())
            {
                fillText.text = string.Format("{0}", InventoryManager.instance.FormatValueString(fragments));
                fillImage.fillAmount = 1.0f;
            }
            else
            {
                int nextRequirement = teammate.FragmentsForNextGrade();
                float fractionOwned = fragments / (float)nextRequirement;
                fillText.text = string.Format("{0} / {1}", IdleEngine.Helpers.StringFormatter.FormatValueString(fragments), IdleEngine.Helpers.StringFormatter.FormatValueString(nextRequirement));
                fillImage.fillAmount = fractionOwned;
            }
            // Fragment cue: enough fragments for the next grade and not yet at max grade.
            showSheen = fragments >= teammate.FragmentsForNextGrade() && teammate.Grade < ConfigManager.instance.MaxGrade();
            // Perks are checked only when the fragment cue is off; a perk buyable with the current
            // perk points switches the icon to the perk variant through refreshPerkUpgradeIcon.
            if (!showSheen && perkUpgradeIcon != null)
            {
                //Show the player that they can spend their point on the perk
                List<Perk> perks = PerkManager.instance.GetPerksByCategory(Perk.PerkCategory.Teammate, teammate.Identifier);
                double perkPoints = InventoryManager.instance.InventoryOfItem("perk_point");
                for (int i = 0; i < perks.Count; i++)
                {
                    Perk perk = perks[i];
                    if (perk.PerkPurchaseableNow(perkPoints))
                    {
                        showSheen = true;
                        refreshPerkUpgradeIcon = false;
                        break;
                    }
                }
            }
        }
        else if (fragmentText != null && fragmentText.gameObject.activeSelf)
        {
            fragmentText.text = "x " + IdleEngine.Helpers.StringFormatter.FormatValueString(fragments);
        }

        if (upgradeIcon != null)
        {
            // Activation is changed only when it differs from the wanted state.
            if (upgradeIcon.gameObject.activeSelf != showSheen)
            {
                upgradeIcon.gameObject.SetActive(showSheen);
            }
            if (showSheen)
            {
                if (fragmentUpgradeIcon != null && perkUpgradeIcon != null)
                {
                    // refreshPerkUpgradeIcon true means the fragment cue won, so the fragment icon
                    // shows; false means a perk is buyable.
                    if (refreshPerkUpgradeIcon)
                    {
                        fragmentUpgradeIcon.enabled = true;
                        perkUpgradeIcon.enabled = false;
                    }
                    else
                    {
                        fragmentUpgradeIcon.enabled = false;
                        perkUpgradeIcon.enabled = true;
                    }
                }
                // Start the animator from a point based off the time within the animation clip
                var state = upgradeIcon.GetCurrentAnimatorStateInfo(0);
                // Normalized start time is Time.time modulo the clip length, so icons restarted at
                // different moments stay in phase; e.g. length 2 and time 7.5 start at 0.75.
                upgradeIcon.Play(state.fullPathHash, -1, Time.time % state.length / state.length);
            }
        }

        // The plain fragment icon is shown only when there is no upgrade cue.
        if (fragmentIcon != null && fragmentIcon.gameObject.activeSelf == showSheen)
        {
            fragmentIcon.gameObject.SetActive(!showSheen);
        }

        if (fillSheen != null)
        {
            // The bar sheen plays only for the fragment cue, not for buyable perks.
            fillSheen.enabled = (showSheen && refreshPerkUpgradeIcon);
        }
    }
}
