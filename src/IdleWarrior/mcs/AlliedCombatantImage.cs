/*
 * Shows the card artwork for the panel's teammate and picks its material. That is greyscale when
 * the card is forced grey, in the unhireable grid, locked in the detail dialog or knocked out in
 * certain lists. On the HUD it uses a per-card flash material, and otherwise the default. Panel,
 * combat, prestige, attire and asset-bundle events re-run SetImage, which reloads the sprite and
 * then calls SetImageState. Flash starts a short fade that Update plays out through the flash
 * material.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine;
using IdleEngine.Modules;
using IdleEngine.Models;
using System.IO;

public class AlliedCombatantImage : MonoBehaviour {
	const float FLASH_FADE = 0.2f;

	private AlliedCombatantPanel owner;
	[SerializeField]
    private Image image;
	[SerializeField]
	private Text downloadText;
	[SerializeField]
	private Material greyscale;
	[SerializeField]
	private Material colorFlash;

	/// <summary>
	/// A private copy of colorFlash, so setting _FlashAmount on one card does not flash every card
	/// that shares the asset.
	/// </summary>
	private Material colorFlashInst;
	private float flashTime = 0.0f;
	private bool forceGreyScale = false;

	void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    void Start () {
        owner.OnTeammateChanged += OnTeammateChanged;

        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOutStateChanged;
        CombatManager.instance.OnTeammateRevived += OnTeammateKnockedOutStateChanged;
    	PlayerManager.instance.OnPrestige += OnPrestige;
        AttireManager.instance.OnAttireChanged += OnAttireChanged;
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;

        SetImage();
    }

	void Update() {
		// Fades _FlashAmount from 1 to 0 over FLASH_FADE seconds. For example, 0.1 s after Flash
		// the value is 0.1/0.2 = 0.5. The fade only advances while the HUD flash material is on
		// the image, so a greyscale card does not use up the flash.
		if (flashTime > 0.0f &&
			image.material == colorFlashInst) {
			flashTime = Mathf.Max (0.0f, flashTime - Time.deltaTime);
			image.material.SetFloat ("_FlashAmount", flashTime / FLASH_FADE);
		}
	}

    void OnDestroy() {
    	owner.OnTeammateChanged -= OnTeammateChanged;

    	CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOutStateChanged;
        CombatManager.instance.OnTeammateRevived -= OnTeammateKnockedOutStateChanged;
    	PlayerManager.instance.OnPrestige -= OnPrestige;
        AttireManager.instance.OnAttireChanged -= OnAttireChanged;
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate) {
    	SetImage();
    }

	public void OnPrestige(bool b) {
		SetImage();
	}

	/// <summary>
	/// Knockout and revive both arrive here. Only the material can change, so the sprite is not
	/// reloaded.
	/// </summary>
	public void OnTeammateKnockedOutStateChanged(IAlliedCombatant teammate) {
		if (teammate == owner.teammate) {
			SetImageState();
		}
	}

    public void OnAttireChanged(Attire attire, Attire.Category category)
    {
        // Only a skin change affects the artwork, and only panels showing the player react to it.
        if(owner.teammate == PlayerManager.instance.Player && category == Attire.Category.Skin)
        {
            SetImage();
        }
    }

    public void OnAssetBundleDownloaded(string bundle)
    {
        if (owner.teammate == null)
        {
            return;
        }

        // Refreshes only when the downloaded bundle holds this teammate's skeleton (looked up
        // without its file extension) or its sprite. Other bundles are ignored.
        Teammate current = owner.teammate as Teammate;
        if (current != null)
        {
            //Check for skeleton.
            string skeletonFile = Path.GetFileNameWithoutExtension(current.SkeletonName);
            string skeletonBundle;
            if (BackendManager.instance.fileToBundleMap.TryGetValue(skeletonFile, out skeletonBundle))
            {
                if (bundle == skeletonBundle)
                {
                    SetImage();
                    return;
                }
            }

            //Check for sprite.
            string spriteFile = current.SpriteName;
            string spriteBundle;
            if (BackendManager.instance.fileToBundleMap.TryGetValue(spriteFile, out spriteBundle))
            {
                if (bundle == spriteBundle)
                {
                    SetImage();
                    return;
                }
            }
        }
    }

    public void SetGreyScale(bool greyScale)
    {
        forceGreyScale = greyScale;
        SetImageState();
    }

    private void SetImage() {
    	if (owner.teammate == null) {
    		return;
    	}
        string spritePath = "Sprites/Cards/" + owner.teammate.SpriteName;
        Sprite sprite = BackendManager.instance.LoadAsset<Sprite>(spritePath, false, false);

        if (sprite == null) {
            EditorLog.LogWarning("Can't load sprite: " + spritePath);
        }

		Teammate tmate = owner.teammate as Teammate;
		// The download label appears for a Teammate whose sprite is not yet downloaded. On the HUD
		// it also appears when the skeleton is missing.
		downloadText.enabled = (tmate!= null && (!BackendManager.instance.IsAssetDownloaded (tmate.SpriteName, true) || (owner.location == AlliedCombatantPanel.Location.HUD && !BackendManager.instance.IsAssetDownloaded(tmate.SkeletonName, true))));

    	// The sprite is assigned even when loading failed and it is null.
    	image.sprite = sprite;

        SetImageState();
    }

    public void SetImageState() {
        // Greyscale takes priority over the HUD flash material. Off the HUD, only a material this
        // class set itself is cleared back to the default.
        if (IsGreyScale()) {
            if (image.material != this.greyscale) {
                image.material = this.greyscale;
            }
        } else {
			if (owner.location == AlliedCombatantPanel.Location.HUD) {
                if (colorFlashInst == null) {
                    colorFlashInst = Instantiate (colorFlash);   
                }
                if (image.material != this.colorFlashInst) {
                    image.material = this.colorFlashInst;
                }
            } else if (image.material == this.greyscale || image.material == this.colorFlashInst) {
                image.material = null;
            }
        }
    }

    public bool IsGreyScale() {
        if (owner == null) {
            EditorLog.LogWarning("owner is null in AlliedCombatantImage.IsGreyScale()");
            return false;
        }

        // Knockout greys the card only on the HUD, the hireable grid and the hired tab. The locked
        // state greys it only in the detail dialog.
        return forceGreyScale || owner.location == AlliedCombatantPanel.Location.UnhireableGrid
            || (owner.location == AlliedCombatantPanel.Location.TeammateDetailDialog && owner.teammate != null && !owner.teammate.IsUnlocked())
            || ((owner.location == AlliedCombatantPanel.Location.HUD || owner.location == AlliedCombatantPanel.Location.HireableGrid || owner.location == AlliedCombatantPanel.Location.TeammatesTabHired) && owner.teammate != null && owner.teammate.IsKnockedOut());
    }

	public void Flash() {
		// A call made during a running fade does not restart it.
		if (flashTime == 0.0f) {
			flashTime = FLASH_FADE;
		}
	}
}
