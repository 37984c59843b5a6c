/*
 * Draws a row of grade stars for the teammate in the parent TeammatePanel. Each slot holds a full
 * and an empty star, and their CanvasGroup alpha picks which one shows. UpdateStars is the single
 * redraw, called on upgrade, knockout, revive and teammate-change events, and from the public
 * setters for forced greyscale and a replacement full-star sprite. Stars turn grey when the parent
 * AlliedCombatantImage reports greyscale or greyscale is forced.
 */
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class TeammateGradeStars : MonoBehaviour
{
    /// <summary>
    /// Parallel lists: emptyStars needs at least as many entries as fullStars, and each Image needs
    /// a CanvasGroup.
    /// </summary>
    [SerializeField]
    private List<Image> fullStars;
    [SerializeField]
    private List<Image> emptyStars;

    [SerializeField]
    private Material greyscale;

    /// <summary>
    /// When set, the stars show the teammate's MinimumGrade instead of its current grade.
    /// </summary>
    [SerializeField]
    private bool useMinGrade;

    private TeammatePanel owner;
    private AlliedCombatantImage acImage;
    private bool forceGrayScale;
    /// <summary>
    /// Sprites of fullStars as first seen, filled once and used to undo SetFullStarSprites.
    /// </summary>
    private List<Sprite> fullStarOriginalSprites;

    private void Awake()
    {
        owner = GetComponentInParent<TeammatePanel>();
        acImage = GetComponentInParent<AlliedCombatantImage>();
    }

    private void Start()
    {
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOutStateChanged;
        CombatManager.instance.OnTeammateRevived += OnTeammateKnockedOutStateChanged;
        owner.OnTeammateChanged += OnTeammateChanged;
        UpdateStars();
        // Caches after the first draw; if SetFullStarSprites ran earlier, the cache already exists
        // and is kept.
        CacheFullStarSpritesIfNecessary();
    }

    private void OnDestroy()
    {
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
        CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOutStateChanged;
        CombatManager.instance.OnTeammateRevived -= OnTeammateKnockedOutStateChanged;
        if (owner != null)
        {
            owner.OnTeammateChanged -= OnTeammateChanged;
        }
    }

    public void OnTeammateUpgrade(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            UpdateStars();
        }
    }

    public void OnTeammateKnockedOutStateChanged(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            UpdateStars();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        UpdateStars();
    }

    public void SetForceGrayscale(bool forceGrayScale)
    {
        this.forceGrayScale = forceGrayScale;
        UpdateStars();
    }

    private void CacheFullStarSpritesIfNecessary()
    {
        if (fullStarOriginalSprites != null)
            return;

        fullStarOriginalSprites = new List<Sprite>();
        for (int i = 0; i < fullStars.Count; ++i)
            fullStarOriginalSprites.Add(fullStars[i].sprite);
    }

    public void SetFullStarSprites(Sprite newSprite)
    {
        CacheFullStarSpritesIfNecessary();

        // A null sprite restores each star's cached original by index, so fullStars must keep its
        // order.
        if (newSprite != null)
        {
            for (int i = 0; i < fullStars.Count; ++i)
                fullStars[i].sprite = newSprite;
        }
        else
        {
            for (int i = 0; i < fullStars.Count; ++i)
                fullStars[i].sprite = fullStarOriginalSprites[i];
        }

        UpdateStars();
    }

    private void UpdateStars()
    {
        if (owner != null && owner.teammate != null)
        {
            int grade = 0;
            if (useMinGrade)
            {
                grade = owner.teammate.MinimumGrade;
            }
            else
            {
                grade = owner.teammateState == null ? owner.teammate.Grade : owner.teammateState.Grade;
            }
            // Clamped to at least MinimumGrade, so a state below the minimum still shows the
            // minimum.
            grade = Mathf.Max(owner.teammate.MinimumGrade, grade);
            bool gray = false;
            if ((acImage != null && acImage.IsGreyScale()) || forceGrayScale)
            {
                gray = true;
            }
            for (int i = 0; i < fullStars.Count; i++)
            {
                // Star i is full when i < grade; e.g. grade 3 over five stars fills indices 0 to 2
                // and leaves 3 and 4 empty.
                if (i < grade)
                {
                    fullStars[i].GetComponent<CanvasGroup>().alpha = 1;
                    emptyStars[i].GetComponent<CanvasGroup>().alpha = 0;
                }
                else
                {
                    fullStars[i].GetComponent<CanvasGroup>().alpha = 0;
                    emptyStars[i].GetComponent<CanvasGroup>().alpha = 1;
                }
                // Materials change only on a real switch, judged by whether the full star already
                // has the greyscale material.
                if (gray && fullStars[i].material != greyscale)
                {
                    fullStars[i].material = emptyStars[i].material = greyscale;
                }
                else if (!gray && fullStars[i].material == greyscale)
                {
                    fullStars[i].material = emptyStars[i].material = null;
                }
            }
        }
    }
}
