/*
 * Pools UI prefab instances by string ID behind lightweight placeholder containers. RegisterPrefab
 * stores the prefab in a static table. GetContainerForPrefabID creates a placeholder whose
 * RectTransform copies the prefab's. Activate fills the placeholder with a pooled or new instance
 * stretched to fit, and Deactivate hides that instance and returns it to the shared pool. All
 * containers share the static state until ClearStatic resets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReusablePrefabContainer : MonoBehaviour
{
    /// <summary>
    /// Null until the first RegisterPrefab; GetContainerForPrefabID and Activate read it without a
    /// null check, so register before using them.
    /// </summary>
    static Dictionary<string, GameObject> prefabDictionary;
    static Dictionary<string, List<GameObject>> prefabPool = new Dictionary<string, List<GameObject>>();

    public GameObject prefabInstance;

    private string prefabID;

    public static void ClearStatic()
    {
        prefabDictionary = null;
        prefabPool = new Dictionary<string, List<GameObject>>();
    }

    public static ReusablePrefabContainer GetContainerForPrefabID(string prefabID)
    {
        var gameObject = new GameObject("ReusablePrefabContainer[" + prefabID + "]");
        var component = gameObject.AddComponent<ReusablePrefabContainer>();
        var rectTransform = gameObject.AddComponent<RectTransform>();
        gameObject.AddComponent<CanvasRenderer>();
        component.prefabID = prefabID;
        GameObject prefabInstance;
        // For an unregistered ID the container keeps default RectTransform values and Activate
        // will later do nothing.
        if (prefabDictionary.TryGetValue(prefabID, out prefabInstance))
        {
            var rt = prefabInstance.GetComponent<RectTransform>();
            rectTransform.CloneRectTransform(rt);
        }

        return component;
    }

    public static void RegisterPrefab(string prefabID, GameObject prefab)
    {
        if (prefabDictionary == null)
        {
            prefabDictionary = new Dictionary<string, GameObject>();
        }

        prefabDictionary[prefabID] = prefab;
    }

    public static bool HasRegisteredPrefab(string prefabID)
    {
        if (prefabDictionary == null)
        {
            return false;
        }

        return prefabDictionary.ContainsKey(prefabID);
    }

    public void Activate()
    {
        GameObject prefab;
        // Does nothing if an instance is already held or the ID has no registered prefab.
        if (prefabInstance == null && prefabDictionary.TryGetValue(prefabID, out prefab))
        {
            List<GameObject> pool;
            if (!prefabPool.TryGetValue(prefabID, out pool))
            {
                prefabPool[prefabID] = pool = new List<GameObject>();
            }

            if (pool.Count > 0)
            {
                prefabInstance = pool.Pop();
            }
            else
            {
                prefabInstance = GameObject.Instantiate(prefab);
            }

            var rectTransform = prefabInstance.GetComponent<RectTransform>();
            rectTransform.SetParent(transform, false);
            // Anchors spanning 0..1 with zero offsets make the instance fill the container
            // exactly.
            rectTransform.anchorMin = rectTransform.offsetMin = rectTransform.offsetMax = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.localScale = Vector3.one;
            // Undoes the HideInHierarchy flag that Deactivate sets on pooled instances.
            rectTransform.hideFlags = HideFlags.None;
        }
    }

    public void Deactivate()
    {
        if (prefabInstance != null)
        {
            List<GameObject> pool;
            if (!prefabPool.TryGetValue(prefabID, out pool))
            {
                prefabPool[prefabID] = pool = new List<GameObject>();
            }

            prefabInstance.SetActive(false);
            // Unparenting keeps the pooled instance alive when the container is destroyed, since
            // Unity destroys children with their parent.
            prefabInstance.transform.SetParent(null);
            prefabInstance.hideFlags = HideFlags.HideInHierarchy;
            pool.Add(prefabInstance);
            prefabInstance = null;
        }
    }
}
