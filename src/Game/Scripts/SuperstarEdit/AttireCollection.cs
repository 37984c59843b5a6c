/*
 * Builds one attire card per attire of the configured category when first started, and saves the
 * game whenever the collection is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class AttireCollection : MonoBehaviour
{
	[SerializeField] private AttirePanel _attirePrefab;
	[SerializeField] private Attire.Category _category;

	void Start()
	{
		IList<Attire> allAttire = AttireManager.instance.GetAllAttire(_category);
		for(int i = 0; i < allAttire.Count; i++) {
			AttirePanel attire = Instantiate(_attirePrefab.gameObject).GetComponent<AttirePanel>();
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position under the new parent.
			attire.transform.SetParent(transform, false);
			attire.SetAttire(allAttire[i]);
		}
	}

	void OnDisable() 
	{
		SaveManager.instance.Save(false);
	}
}
