/*
 * Keeps named pools of inactive clones under this singleton's transform and hands them out in
 * place of new instances. CreatePool fills a pool. Spawn takes the last clone, activates it and
 * records which pool it came from. Recycle uses that record to deactivate the object and put it
 * back, or destroys it if its pool has since been removed. Only objects handed out by Spawn can be
 * recycled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : Singleton<ObjectPool>
{
    private const int DEFAULT_POOL_SIZE = 4;

    private Dictionary<string, Pool> _recycledObjects = new Dictionary<string, Pool>();
    /// <summary>
    /// Maps each object currently handed out to its pool identifier; the entry exists from Spawn
    /// until Recycle.
    /// </summary>
    private Dictionary<GameObject, string> _spawnedObjects = new Dictionary<GameObject, string>();

    /// <summary>
    /// Pool is a struct, but its list is a reference, so a copy read from the dictionary still
    /// changes the stored pool's contents.
    /// </summary>
    private struct Pool
    {
        private readonly List<GameObject> copies;
        private readonly GameObject original;
        private readonly Transform parent;

        public Pool(GameObject source, int initialCapacity, Transform parent)
        {
            this.original = source;
            this.parent = parent;

            copies = new List<GameObject>(initialCapacity);

            for (int i = 0; i < initialCapacity; i++)
            {
                GameObject copy = Instantiate(source);

                // Put it away
                copy.SetActive(false);

                copy.transform.SetParent(parent, false);

                this.copies.Add(copy);
            }
        }

        public int InactiveCount
        {
            get { return copies.Count; }
        }

        /// <summary>
        /// Spawns a game object from the pool
        /// </summary>
        public GameObject Spawn()
        {
            // If we don't have anything in the pool, we grow the pool.
            if (copies.Count == 0)
            {
                int oldCapacity = copies.Capacity;
                // As an example of growth, a pool of 4 with every copy handed out doubles its
                // capacity to 8 and gets four new clones. The number of clones added is the list's
                // current capacity, which may already have grown through Recycle.
                copies.Capacity *= 2;
                for (int i = 0; i < oldCapacity; i++)
                {
                    GameObject copy = Instantiate(original);

                    // Put it away
                    copy.SetActive(false);

                    copy.transform.SetParent(parent, false);

                    this.copies.Add(copy);
                }
            }

            // Grab the last index
            int index = copies.Count - 1;
            GameObject ret = copies[index];

            ret.SetActive(true);

            // Taking from the end keeps each removal constant-time.
            copies.RemoveAt(index);
            return ret;
        }

        /// <summary>
        /// Returns a GameObject to the pool
        /// </summary>
        /// <param name="obj">The GameObject to recycle</param>
        public void Recycle(GameObject obj)
        {
            copies.Add(obj);

            obj.SetActive(false);
            // Unlike the constructor, this reparenting keeps the object's world position.
            obj.transform.SetParent(parent);
        }

        /// <summary>
        /// Just clears the pooled objects
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < copies.Count; i++)
            {
                UnityEngine.Object.Destroy(copies[i]);
            }
            copies.Clear();
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public void CreatePool(GameObject go, string identifier = null, int poolSize = DEFAULT_POOL_SIZE)
    {
        identifier = identifier ?? go.name;
        // A repeated identifier keeps the existing pool and only logs a warning. The identifier
        // defaults to the prefab's name.
        if(_recycledObjects.ContainsKey(identifier))
        {
            Debug.LogWarningFormat(go, "Pool with identifier {0} already exists", identifier);
            return;
        }
        
        _recycledObjects[identifier] = new Pool(go, poolSize, this.transform);
    }

    public void CreatePool(string resource, string identifier = null, int poolSize = DEFAULT_POOL_SIZE)
    {
        identifier = identifier ?? resource;
        CreatePool((GameObject)Resources.Load(resource), identifier, poolSize);
    }

    public void DestroyPool(string identifier)
    {
        // Only the inactive copies are destroyed; objects still handed out remain tracked and are
        // destroyed when recycled. An unknown identifier throws.
        _recycledObjects[identifier].Destroy();
        _recycledObjects.Remove(identifier);
    }

    public bool PoolExists(string identifier)
    {
        return _recycledObjects.ContainsKey(identifier);
    }

    public int AvailablePoolObjects( string identifier )
    {
        if( !PoolExists( identifier ) )  return 0;
        return _recycledObjects[identifier].InactiveCount;
    }

    public GameObject Spawn(string identifier)
    {
        // An unknown identifier throws KeyNotFoundException from the dictionary.
        Pool pool = _recycledObjects[identifier];

        GameObject obj = pool.Spawn();
        // Add throws if this object is already recorded as spawned.
        _spawnedObjects.Add(obj, identifier);

        return obj;
    }

    public void Recycle(GameObject obj)
    {
        if (!_spawnedObjects.ContainsKey(obj))
        {
            Debug.LogError("Never spawned " + obj, obj);
            return;
        }

        string identifier = _spawnedObjects[obj];
        _spawnedObjects.Remove(obj);

        Pool pool;
        if (_recycledObjects.TryGetValue(identifier, out pool))
        {
            pool.Recycle(obj);
        }
        else
        {
            Destroy(obj);
        }
    }
}
