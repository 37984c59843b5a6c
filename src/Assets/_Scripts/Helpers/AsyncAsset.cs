using UnityEngine;

namespace IdleEngine.Helpers
{
    /// <summary>
    /// Wraps either an asset bundle request or a resource request behind one type. It exposes the
    /// loaded asset cast to T and completion through whichever request was supplied, and the bundle
    /// request wins when it is set.
    /// </summary>
    public class AsyncAsset<T> where T : Object
    {
        private readonly AssetBundleRequest _assetBundleRequest;
        private readonly ResourceRequest _resourceRequest;

        public AsyncAsset(AssetBundleRequest assetBundleRequest)
        {
            _assetBundleRequest = assetBundleRequest;
        }

        public AsyncAsset(ResourceRequest resourceRequest)
        {
            _resourceRequest = resourceRequest;
        }

        public T asset
        {
            get
            {
                if (_assetBundleRequest != null)
                {
                    return (T)_assetBundleRequest.asset;
                }

                return (T)_resourceRequest.asset;
            }
        }

        /// <summary>
        /// Lets callers, and isDone below, treat the wrapper as its underlying AsyncOperation.
        /// </summary>
        public static implicit operator AsyncOperation(AsyncAsset<T> self)
        {
            if (self._assetBundleRequest != null)
            {
                return self._assetBundleRequest;
            }

            return self._resourceRequest;
        }

        public bool isDone { get { return ((AsyncOperation)this).isDone; } }
    }
}
