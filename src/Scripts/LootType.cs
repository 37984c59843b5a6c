/*
 * Declares the LootType enum with eight named kinds.
 */
using UnityEngine;

public enum LootType
{
	Wrestler,
	Perk,
	Shard,
	HardCurrency,
	SoftCurrency,
	BossOnlyTime,
	OtherCurrency,
	Attire,
}
