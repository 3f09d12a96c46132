using System;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// equality comparer using the natural Equals and GetHashCode of the items
    /// </summary>
    [Serializable]
    public sealed class NaturalEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// shared instance
        /// </summary>
        private static NaturalEqualityComparer<T> cached;

        /// <summary>
        /// constructor
        /// </summary>
        private NaturalEqualityComparer()
        {
        }

        /// <summary>
        /// default instance
        /// </summary>
        public static NaturalEqualityComparer<T> Default
        {
            get
            {
                // Created lazily and without locking, so racing threads may each create one; the
                // instance holds no fields, so either works.
                return cached ?? (cached = new NaturalEqualityComparer<T>());
            }
        }

        /// <summary>
        /// hash code of an item, 0 for null
        /// </summary>
        [Tested]
        public int GetHashCode(T item)
        {
            if (item != null)
                return item.GetHashCode();

            // Null hashes to 0, matching Equals, which treats two nulls as equal.
            return 0;
        }

        /// <summary>
        /// compare two items
        /// </summary>
        [Tested]
        public bool Equals(T item1, T item2)
        {
            if (item1 != null)
                return item1.Equals(item2);

            // With item1 null, the result is true only when item2 is also null.
            return item2 == null;
        }
    }

    /// <summary>
    /// equality comparer for items implementing IEquatable
    /// </summary>
    [Serializable]
    public class EquatableEqualityComparer<T> : IEqualityComparer<T> where T : IEquatable<T>
    {
        /// <summary>
        /// constructor
        /// </summary>
        private EquatableEqualityComparer()
        {
        }

        /// <summary>
        /// default instance
        /// </summary>
        public static EquatableEqualityComparer<T> Default
        {
            get
            {
                // The static field initializer has already created the instance, so the fallback
                // here does not run.
                return cached ?? (cached = new EquatableEqualityComparer<T>());
            }
        }

        /// <summary>
        /// hash code of an item, 0 for null
        /// </summary>
        public int GetHashCode(T item)
        {
            if (item != null)
                return item.GetHashCode();

            return 0;
        }

        /// <summary>
        /// compare two items
        /// </summary>
        public bool Equals(T item1, T item2)
        {
            if (item1 != null)
                return item1.Equals(item2);

            return item2 == null;
        }

        /// <summary>
        /// shared instance
        /// </summary>
        private static EquatableEqualityComparer<T> cached = new EquatableEqualityComparer<T>();
    }
}
