/*
 * Bounded in-memory cache from key to value: a sorted C5 dictionary holds the entries and a linked
 * list keeps keys in insertion order so the oldest can be evicted. Lookups do not change that
 * order, so eviction is first in, first out.
 */
using System.Collections.Generic;
using System.Linq;

using C5;

namespace LogStormStudio.Ctrl.OutputFiles
{
    public class FileCacheBase<K, V>
    {
        public const int MAX_SIZE = 1000;

        private C5.TreeDictionary<K, V> mainDic;
        private C5.LinkedList<K> timeList;

        protected ulong maxSampleFileSize;
        protected uint fileIndex;

        public FileCacheBase()
        {
            this.mainDic = new TreeDictionary<K, V>();
            this.timeList = new C5.LinkedList<K>();
        }

        public void SetMaxSampleFileSize(ulong maxSampleFileSize)
        {
            this.maxSampleFileSize = maxSampleFileSize;
        }

        public void SetFileIndex(uint fileIndex)
        {
            this.fileIndex = fileIndex;
        }

		public void Clear()
		{
			this.mainDic.Clear();
			this.timeList.Clear();
		}

		public int Add(K key, V value)
        {
            // Eviction is checked before inserting, so the cache settles at MAX_SIZE + 1 = 1001
            // entries; it also runs when the key is already present.
            if (this.timeList.Count > MAX_SIZE)
            {
                this.mainDic.Remove(this.timeList.First);
                this.timeList.RemoveAt(0);
            }

            V tmp = default(V);
            // An existing key keeps its first value and the new value is dropped.
            if (!this.mainDic.Find(ref key, out tmp))
            {
                this.mainDic.Add(key, value);
                this.timeList.Add(key);
            }

            return 0;
        }

        public bool FindValue(K key, out V value)
        {
            value = default(V);
            return this.mainDic.Find(key, out value);
        }
    }
}
