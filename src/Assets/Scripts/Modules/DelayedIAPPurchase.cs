/*
 * Holds an in-app purchase receipt together with the package identifiers it grants, so the
 * purchase can be stored and rebuilt later. ToJSON writes the "receipt" and "packageIDs" keys that
 * the object constructor reads back. GetPendingPackages then resolves the identifiers against
 * InventoryManager's package table.
 */
using System;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;

namespace IdleEngine.Modules
{
    public class DelayedIAPPurchase
    {

        public string receipt;
        public string[] packageIDs;

        public DelayedIAPPurchase(string receipt, string[] packageIDs)
        {
            this.receipt = receipt;
            this.packageIDs = packageIDs;
        }

        /// <summary>
        /// Keeps only each package's Identifier, in list order, so the result matches the
        /// string-array form.
        /// </summary>
        public DelayedIAPPurchase(string receipt, List<Package> packages)
        {
            this.receipt = receipt;
            packageIDs = new string[packages.Count];
            for (int i = 0; i < packages.Count; i++)
            {
                packageIDs[i] = packages[i].Identifier;
            }
        }

        /// <summary>
        /// Both keys must be present, because the dictionary indexer throws when one is missing; a
        /// receipt value that is not a string becomes null.
        /// </summary>
        public DelayedIAPPurchase(System.Object JSONObject)
        {
            var dictionary = ConfigManager.instance.ConvertFromJSONObject<Dictionary<string, System.Object>>(JSONObject);
            receipt = dictionary["receipt"] as string;
            packageIDs = ConfigManager.instance.ConvertFromJSONObject<List<string>>(dictionary["packageIDs"]).ToArray();
        }

        /// <summary>
        /// Identifiers with no entry in InventoryManager.instance.packages are skipped silently, so
        /// the list can be shorter than packageIDs while keeping its order.
        /// </summary>
        public List<Package> GetPendingPackages()
        {
            var outPackages = new List<Package>();
            for (int i = 0; i < packageIDs.Length; i++)
            {
                Package package;
                if (InventoryManager.instance.packages.TryGetValue(packageIDs[i], out package))
                {
                    outPackages.Add(package);
                }
            }
            return outPackages;
        }

        public override string ToString()
        {
            // Shows only the first identifier; an empty packageIDs array makes this line throw.
            var s = string.Format("Package: {0}, Receipt = {1}", packageIDs[0], receipt);
            return s;
        }

        public string ToJSON()
        {
            var dictionary = new Dictionary<string, System.Object>()
            {
                { "receipt", receipt},
                { "packageIDs", packageIDs},
            };
            return PlayFab.Json.PlayFabSimpleJson.SerializeObject(dictionary);
        }

    }
}
