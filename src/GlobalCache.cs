using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Crosstales.DJ.Util;
using Crosstales.Common.Util;
using UnityEngine.Serialization;

namespace Crosstales.DJ
{
    /// <summary>Global cache for 'AudioClip'-objects and audio-data (MP3/OGG).</summary>
    [ExecuteInEditMode, DisallowMultipleComponent]
    [HelpURL("https://docs.example/media/data/assets/DJ/api/class_global_cache.html")]
    public class GlobalCache : Singleton<GlobalCache>
    {
        #region Variables

        /// <summary>All available clips in the cache.</summary>
        public static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        /// <summary>All available audio datas in the cache.</summary>
        public static readonly Dictionary<string, byte[]> AudioDatas = new Dictionary<string, byte[]>();

        //keys for cache clearing
        private static readonly List<string> clipKeys = new List<string>();

        /// <summary>
        /// Keys are kept in insertion order. Index 0 is the oldest entry and is evicted first.
        /// Reads never reorder keys, so eviction is first-in first-out.
        /// </summary>
        private static readonly List<string> audioDataKeys = new List<string>();

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field names when scenes or prefabs
        /// load.
        /// </summary>
        [FormerlySerializedAs("ClipCacheSize")]
        [Header("Cache Settings"), Tooltip("Size of the clip cache in MB (default: 256)"), Range(16, Constants.DEFAULT_MAX_CACHE_SIZE_CLIPS), SerializeField]
        private int clipCacheSize = Constants.DEFAULT_CACHE_SIZE_CLIPS;

        [FormerlySerializedAs("DataCacheSize"), Tooltip("Size of the data cache in MB (default: 128)"), Range(16, Constants.DEFAULT_MAX_CACHE_SIZE_DATA), SerializeField]
        private int dataCacheSize = Constants.DEFAULT_CACHE_SIZE_DATA;

        private Transform tf;

        #endregion


        #region Properties

        /// <summary>Size of the clip cache in bytes.</summary>
        public int ClipCacheSize
        {
            // MB to bytes: 256 * 1048576 = 268435456. The 1024 MB maximum gives 1073741824, which
            // still fits in an int.
            get => clipCacheSize * 1048576;
            // Takes bytes and truncates to whole MB, e.g. 300000000 gives 286 MB. Anything under
            // 16 MB becomes 16.
            set => clipCacheSize = Mathf.Clamp(value / 1048576, 16, Constants.DEFAULT_MAX_CACHE_SIZE_CLIPS);
        }

        /// <summary>Size of the data cache in bytes.</summary>
        public int DataCacheSize
        {
            get => dataCacheSize * 1048576;
            set => dataCacheSize = Mathf.Clamp(value / 1048576, 16, Constants.DEFAULT_MAX_CACHE_SIZE_DATA);
        }

        public int CurrentDataCacheSize
        {
            get
            {
                // Recomputed on every call by summing all array lengths, so each eviction loop
                // step walks the whole cache.
                return AudioDatas.Sum(pair => pair.Value.Length);
            }
        }

        public int CurrentClipCacheSize
        {
            get
            {
                // Counts each clip as samples * 8 bytes, e.g. 44100 samples gives 352800 bytes.
                return Clips.Sum(pair => pair.Value.samples * 2 * 4);
            }
        }

        #endregion

        #region MonoBehaviour methods

        /// <summary>
        /// Runs when inspector values change and keeps both sizes within 16 to 1024 MB, the same
        /// range the properties enforce.
        /// </summary>
        private void OnValidate()
        {
            if (clipCacheSize <= 16)
            {
                clipCacheSize = 16;
            }
            else if (clipCacheSize > Constants.DEFAULT_MAX_CACHE_SIZE_CLIPS)
            {
                clipCacheSize = Constants.DEFAULT_MAX_CACHE_SIZE_CLIPS;
            }

            if (dataCacheSize <= 16)
            {
                dataCacheSize = 16;
            }
            else if (dataCacheSize > Constants.DEFAULT_MAX_CACHE_SIZE_DATA)
            {
                dataCacheSize = Constants.DEFAULT_MAX_CACHE_SIZE_DATA;
            }
        }

        /// <summary>
        /// The cache is cleared before the base shutdown runs, so clips are destroyed while this
        /// object still exists.
        /// </summary>
        protected override void OnApplicationQuit()
        {
            ClearCache();

            base.OnApplicationQuit();
        }

        #endregion

        #region Public static methods

        /// <summary>Reset the singleton to the original prefab.</summary>
        public static void ResetObject()
        {
            DeleteInstance();
        }

        #endregion


        #region Public methods

        /// <summary>Get a specific clip from the cache.</summary>
        /// <param name="key">Key for the clip</param>
        /// <returns>Cached clip</returns>
        public AudioClip GetClip(string key)
        {
            if (key != null)
            {
                // On a miss TryGetValue leaves ac null, which is what gets returned.
                Clips.TryGetValue(key, out AudioClip ac);

                return ac;
            }

            return null;
        }

        /// <summary>Removes a clip from the cache.</summary>
        /// <param name="key">Key for the clip</param>
        public void RemoveClip(string key)
        {
            if (key != null && Clips.ContainsKey(key))
            {
                // The clip object itself is destroyed, so any caller still holding it loses it,
                // not just the cache.
                Destroy(Clips[key]);
                Clips.Remove(key);
                clipKeys.Remove(key);
            }
        }

        /// <summary>Add a clip to the cache.</summary>
        /// <param name="key">Key for the clip</param>
        /// <param name="data">Clip to add.</param>
        public void AddClip(string key, AudioClip data)
        {
            // A duplicate key is ignored. The existing entry stays and the new clip is neither
            // stored nor destroyed.
            if (key != null && data != null && !Clips.ContainsKey(key))
            {
                // Evicts oldest clips until the current total is under the limit. The new clip is
                // not counted, so one add can push the total past the limit, e.g. a 300 MB clip
                // into a 256 MB cache.
                while (CurrentClipCacheSize >= ClipCacheSize)
                {
                    RemoveClip(clipKeys[0]);
                }

                // Clips and clipKeys must change together. Eviction reads clipKeys[0] and expects
                // it to exist in Clips.
                Clips.Add(key, data);
                clipKeys.Add(key);
            }
        }

        /// <summary>Get a specific audio data from the cache.</summary>
        /// <param name="key">Key for the data</param>
        /// <returns>Cached raw data</returns>
        public byte[] GetData(string key)
        {
            if (key != null)
            {
                AudioDatas.TryGetValue(key, out byte[] ad);

                return ad;
            }

            return null;
        }

        /// <summary>Removes a data from the cache.</summary>
        /// <param name="key">Key for the raw data</param>
        public void RemoveData(string key)
        {
            if (key != null && AudioDatas.ContainsKey(key))
            {
                AudioDatas.Remove(key);
                audioDataKeys.Remove(key);
            }
        }

        /// <summary>Add raw data to the cache.</summary>
        /// <param name="key">Key for the raw data</param>
        /// <param name="data">Data to add.</param>
        public void AddData(string key, byte[] data)
        {
            if (key != null && data != null && !AudioDatas.ContainsKey(key))
            {
                // Same eviction as for clips, counted in bytes of the stored arrays. Arrays are
                // only dropped, not destroyed.
                while (CurrentDataCacheSize >= DataCacheSize)
                {
                    RemoveData(audioDataKeys[0]);
                }

                AudioDatas.Add(key, data);
                audioDataKeys.Add(key);
            }
        }

        /// <summary>Clears the audio data cache.</summary>
        public void ClearDataCache()
        {
            // Also resets the cached and non-cached data counters in Context.
            Context.NumberOfCachedData = 0;
            Context.NumberOfNonCachedData = 0;
            AudioDatas.Clear();
            audioDataKeys.Clear();
        }

        /// <summary>Clears the clips cache.</summary>
        public void ClearClipCache()
        {
            Context.NumberOfCachedClips = 0;
            Context.NumberOfNonCachedClips = 0;

            // Every clip is destroyed before the dictionary is cleared, otherwise the clip objects
            // would outlive the cache.
            foreach (KeyValuePair<string, AudioClip> kvp in Clips)
            {
                Destroy(kvp.Value);
            }

            Clips.Clear();
            clipKeys.Clear();
        }

        /// <summary>Clears both caches.</summary>
        public void ClearCache()
        {
            ClearClipCache();
            ClearDataCache();
        }

        #endregion   
    }
}
