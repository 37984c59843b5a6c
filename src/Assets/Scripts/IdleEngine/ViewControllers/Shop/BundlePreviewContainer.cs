/*
 * Fills a bundle preview from a Package with its card, shard, gold and perk point range texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using IdleEngine.Helpers;

public class BundlePreviewContainer : MonoBehaviour {

	[SerializeField]
	private GameObject cardAmountContainer;

	[SerializeField]
	private Text cardAmountLabel;

	[SerializeField]
	private GameObject shardAmountContainer;
	
	[SerializeField]
	private Text shardAmountLabel;

	[SerializeField]
	private GameObject goldAmountContainer;
	
	[SerializeField]
	private Text goldAmountLabel;

    [SerializeField]
    private GameObject perkPointAmountContainer;

    [SerializeField]
    private Text perkPointAmountLabel;


	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Each row shows its range text and is active only when that text is neither null nor empty,
	/// so a bundle without gold hides the gold row.
	/// </summary>
	public void SetPack(Package package)
    {
        cardAmountLabel.text = package.BundleCardRangeDisplay;
        shardAmountLabel.text = package.BundleShardRangeDisplay;
        goldAmountLabel.text = package.BundleGoldRangeDisplay;
        perkPointAmountLabel.text = package.BundlePerkPointRangeDisplay;

        cardAmountContainer.SetActive(!String.IsNullOrEmpty(package.BundleCardRangeDisplay));
        shardAmountContainer.SetActive(!String.IsNullOrEmpty(package.BundleShardRangeDisplay));
        goldAmountContainer.SetActive(!String.IsNullOrEmpty(package.BundleGoldRangeDisplay));
        perkPointAmountContainer.SetActive(!String.IsNullOrEmpty(package.BundlePerkPointRangeDisplay));
    }
}
