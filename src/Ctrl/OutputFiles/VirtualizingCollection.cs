using System;
using System.Collections;
using System.Collections.Generic;

namespace LogStormStudio.Ctrl.OutputFiles
{
	/// <summary>
	/// Read-only list that asks its provider for the item count once and loads items a page at a
	/// time when they are first indexed. Loaded pages are kept. Everything runs on the caller's
	/// thread, as the file caches behind the providers are not thread-safe.
	/// </summary>
	public class VirtualizingCollection<T> : IList<T>, IList
	{
		public const int PAGE_SIZE = 100;

		private IItemsProvider<T> itemsProvider;
		private int count = -1;
		private Dictionary<int, IList<T>> pages = new Dictionary<int, IList<T>>();

		//****************************************************************************

		public VirtualizingCollection(IItemsProvider<T> itemsProvider)
		{
			this.itemsProvider = itemsProvider;
		}

		//****************************************************************************

		/// <summary>
		/// Fetched from the provider on first use only, so lines added later are not seen until a
		/// new collection is made.
		/// </summary>
		public int Count
		{
			get
			{
				if (count == -1)
				{
					count = itemsProvider.FetchCount();
				}
				return count;
			}
		}

		/// <summary>
		/// Loads the page holding index on first access, e.g. index 250 loads items 200 to 299.
		/// </summary>
		public T this[int index]
		{
			get
			{
				int pageIndex = index / PAGE_SIZE;
				int pageOffset = index % PAGE_SIZE;

				IList<T> page;
				if (!pages.TryGetValue(pageIndex, out page))
				{
					page = itemsProvider.FetchRange(pageIndex * PAGE_SIZE, PAGE_SIZE);
					pages.Add(pageIndex, page);
				}

				return page[pageOffset];
			}
			set { throw new NotSupportedException(); }
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Only items of loaded pages are found, by instance; any other item gives -1.
		/// </summary>
		public int IndexOf(T item)
		{
			foreach (KeyValuePair<int, IList<T>> page in pages)
			{
				for (int i = 0; i < page.Value.Count; i++)
				{
					if (ReferenceEquals(page.Value[i], item))
					{
						return page.Key * PAGE_SIZE + i;
					}
				}
			}
			return -1;
		}

		int IList.IndexOf(object value)
		{
			// WPF also asks for its own placeholder objects, which are not in the list.
			return (value is T) ? IndexOf((T)value) : -1;
		}

		public bool Contains(T item)
		{
			return IndexOf(item) != -1;
		}

		bool IList.Contains(object value)
		{
			return ((IList)this).IndexOf(value) != -1;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			for (int i = 0; i < Count; i++)
			{
				array[arrayIndex + i] = this[i];
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			for (int i = 0; i < Count; i++)
			{
				array.SetValue(this[i], index + i);
			}
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		bool IList.IsFixedSize
		{
			get { return true; }
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		//****************************************************************************
		// The list is read-only.

		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		int IList.Add(object value)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		void IList.Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public bool Remove(T item)
		{
			throw new NotSupportedException();
		}

		void IList.Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}
	}
}
