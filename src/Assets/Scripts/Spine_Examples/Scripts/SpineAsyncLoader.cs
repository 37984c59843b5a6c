/*
 * Preloads Spine skeleton data in three stages. A coroutine loads the asset through BackendManager
 * and queues its JSON text, then a background thread parses that text into a dictionary. Update
 * then hands one parsed result per frame to GetSkeletonData on the main thread. Each queue is
 * shared between the two threads and guarded by a lock on itself, while _preloadingAssets is used
 * only from main-thread methods and holds each resource's status for IsPreloadComplete.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class SpineAsyncLoader : Singleton<SpineAsyncLoader>
{
    class SkeletonDataStatus
    {
        public readonly IdleEngine.Helpers.AsyncAsset<SkeletonDataAsset> asyncAsset;
        /// <summary>
        /// Set by Update once the parsed JSON has been handed to the asset.
        /// </summary>
        public bool loadComplete;
        public SkeletonDataStatus(IdleEngine.Helpers.AsyncAsset<SkeletonDataAsset> asyncAsset)
        {
            this.asyncAsset = asyncAsset;
            this.loadComplete = false;
        }
    }

    struct UnparsedJson
    {
        public string key;
        public string json;

        public UnparsedJson(string key, string json)
        {
            this.key = key;
            this.json = json;
        }
    }

    struct ParsedJson
    {
        public string key;
        public Dictionary<string, object> json;

        public ParsedJson(string key, Dictionary<string, object> json)
        {
            this.key = key;
            this.json = json;
        }
    }

    Thread _workerThread;
    /// <summary>
    /// Volatile so the worker loop sees the flag set by OnDestroy and exits.
    /// </summary>
    volatile bool _abort = false;

    readonly Dictionary<string, SkeletonDataStatus> _preloadingAssets = new Dictionary<string, SkeletonDataStatus>();
    readonly Queue<UnparsedJson> _unparsedJsonQueue = new Queue<UnparsedJson>();
    readonly Queue<ParsedJson> _parsedJsonQueue = new Queue<ParsedJson>();

    void Start()
    {
        _workerThread = new Thread(ParseJsonFromQueue);
        _workerThread.Start();
    }

    void Update()
    {
        // If a skel.json was parsed by the thread then finish the load on the main thread
        ParsedJson parsed = new ParsedJson();
        lock (_parsedJsonQueue)
        {
            if (_parsedJsonQueue.Count > 0)
            {
                parsed = _parsedJsonQueue.Dequeue();
            }
        }
        SkeletonDataStatus status;
        // Results whose key was removed by ClearPreloadedAssets in the meantime are dropped here.
        if (parsed.key != null && _preloadingAssets.TryGetValue(parsed.key, out status))
        {
            status.asyncAsset.asset.GetSkeletonData(false, parsed.json);
            status.loadComplete = true;
        }
    }

    void OnDestroy()
    {
        _abort = true;
    }

    /// <summary>
    /// Start preloading the specified skeleton data resource asset in the background.
    /// </summary>
    public void Preload(string resource)
    {
        if (!HasStartedPreloading(resource))
        {
            StartCoroutine(PreloadCoroutine(resource));
        }
    }

    IEnumerator PreloadCoroutine(string resource)
    {
        // Load the spine asset bundle (and it's skel.json), but don't call GetSkeletonData() until Update() (on the main thread).
        // This way all of the non-thread-safe native calls are done on the main thread.
        var asyncAsset = IdleEngine.Modules.BackendManager.instance.LoadAssetAsync<SkeletonDataAsset>(resource, false, false);
        // Registered before the first yield, so HasStartedPreloading is true as soon as Preload
        // returns and a second Preload of the same name starts no coroutine.
        _preloadingAssets.Add(resource, new SkeletonDataStatus(asyncAsset));
        yield return asyncAsset;

        // Load the text data and parse it on the _workerThread outside the main thread
        TextAsset skelJson = asyncAsset.asset.skeletonJSON;
        string json = skelJson.text;
        lock (_unparsedJsonQueue)
        {
            _unparsedJsonQueue.Enqueue(new UnparsedJson(resource, json));
        }
    }

    public bool HasStartedPreloading(string resource)
    {
        return _preloadingAssets.ContainsKey(resource);
    }

    public bool IsPreloadComplete(string resource)
    {
        // The dictionary indexer throws KeyNotFoundException for a resource never preloaded or
        // already cleared; check HasStartedPreloading first.
        return _preloadingAssets[resource].loadComplete;
    }

    public SkeletonDataAsset GetSkeletonData(string resource)
    {
        // Also throws for unknown resources, and returns the asset whether or not its parsed data
        // has been applied yet.
        SkeletonDataStatus status = _preloadingAssets[resource];
        return status.asyncAsset.asset;
    }

    /// <summary>
    /// Remove all assets that have been preloaded.
    /// </summary>
    public void ClearPreloadedAssets(params string[] exceptions)
    {
        List<SkeletonDataStatus> exceptionStatuses = null;
        List<string> exceptionKeys = null;
        // Collects the surviving entries first, skipping names that are not loaded and duplicates;
        // with exceptions ("a", "a", "x") and only "a" preloaded, one "a" is kept.
        if (exceptions != null && exceptions.Length > 0)
        {
            exceptionStatuses = new List<SkeletonDataStatus>();
            exceptionKeys = new List<string>();
            for (int i = 0; i < exceptions.Length; ++i)
            {
                SkeletonDataStatus status;
                if (_preloadingAssets.TryGetValue(exceptions[i], out status) && !exceptionKeys.Contains(exceptions[i]))
                {
                    exceptionKeys.Add(exceptions[i]);
                    exceptionStatuses.Add(status);
                }
            }
        }

        _preloadingAssets.Clear();

        if (exceptionStatuses != null)
        {
            for (int i = 0; i < exceptionStatuses.Count; ++i)
            {
                _preloadingAssets.Add(exceptionKeys[i], exceptionStatuses[i]);
            }
        }
    }

    void ParseJsonFromQueue()
    {
        // Checks the queue about once a millisecond until OnDestroy sets _abort.
        while (!_abort) // Just sit and spin in the background.
        {
            UnparsedJson unparsed = new UnparsedJson();
            lock (_unparsedJsonQueue)
            {
                if (_unparsedJsonQueue.Count > 0)
                {
                    unparsed = _unparsedJsonQueue.Dequeue();
                }
            }

            // Creation of Spine's skel.json parsed json data structure in the background thread
            if (unparsed.key != null)
            {
                String input = unparsed.json;
                TextReader textReader = new StringReader(input);
                // Parsing runs outside any lock, so the main thread can keep enqueuing meanwhile.
                var parsed = (Dictionary<String, object>)Spine.Json.Deserialize(textReader);

                lock (_parsedJsonQueue)
                {
                    _parsedJsonQueue.Enqueue(new ParsedJson(unparsed.key, parsed));
                }
            }

            Thread.Sleep(1);
        }
    }

}
