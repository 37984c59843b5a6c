/*
 * Creates the five floating-currency pools from prefabs under Resources, 25 objects each, and then
 * marks the manager as woken.
 */
using UnityEngine;

public class FloatingCurrencyManager : Singleton<FloatingCurrencyManager>
{
    public bool Woke { get; protected set; }
    public void WakeUp()
    {
        FloatingCurrency gold = (Resources.Load<FloatingCurrency>("Prefabs/Currency/Gold3D"));
        // Pool keys must match the names GetFloatingCurrencyForType spawns by.
        ObjectPool.instance.CreatePool(gold.gameObject, "floating-gold", 25);
        FloatingCurrency cash = (Resources.Load<FloatingCurrency>("Prefabs/Currency/Cash3D"));
        ObjectPool.instance.CreatePool(cash.gameObject, "floating-cash", 25);

		var eventPref = (Resources.Load<FloatingCurrency>("Prefabs/Currency/EventToken3D"));
		ObjectPool.instance.CreatePool(eventPref.gameObject, "floating-event", 25);

		var perkPoint = (Resources.Load<FloatingCurrency>("Prefabs/Currency/PerkPoint3D"));
		ObjectPool.instance.CreatePool(perkPoint.gameObject, "floating-perk", 25);

        FloatingCurrency shard = (Resources.Load<FloatingCurrency>("Prefabs/Currency/Shard3D"));
        ObjectPool.instance.CreatePool(shard.gameObject, "floating-shard", 25);

		// Set last: if a prefab fails to load, the null access throws, Woke stays false, and the
		// next request calls WakeUp again.
		Woke = true;
    }
}
