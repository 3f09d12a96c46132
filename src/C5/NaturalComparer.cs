using System;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// Represents the natural comparer for a type T : IComparable&lt;T&gt;.
    /// <para>
    /// This is a
    /// stateless comparer which by default not equips the comparable type it
    /// is used for with an equaler. 
    /// </para>
    /// </summary>
    /// <typeparam name="T">The type to compare</typeparam>
    [Serializable]
    public class NaturalComparer<T> : IComparer<T> where T : IComparable<T>
    {
        #region IComparer<T> Members

        /// <summary>
        /// Compare two objects by asking the first using <code>CompareTo</code>.
        /// </summary>
        /// <param name="item1">The first object.</param>
        /// <param name="item2">The second object.</param>
        /// <returns>-1, 0, or 1 according to the result of
        /// <code>item1.CompareTo(item2)</code></returns>
        [Tested]
        public int Compare(T item1, T item2) { if (item1 == null) { return item2 == null ? 0 : -1; } return item1.CompareTo(item2); }

        #endregion

    }

    /// <summary>
    /// Represents the natural comparer for a type T : System.IComparable.
    /// <para>
    /// This is a
    /// stateless comparer which by default not equips the comparable type it
    /// is used for with an equaler. The natural comparer is serializable.</para>
    /// </summary>
    [Serializable]
    public class NaturalComparerO<T> : IComparer<T> where T : IComparable
    {
        #region IComparer<T> Members

        /// <summary>
        /// Compare two objects by asking the first using <code>CompareTo</code>.
        /// </summary>
        /// <param name="item1">The first object.</param>
        /// <param name="item2">The second object.</param>
        /// <returns>-1, 0, or 1 according to the result of
        /// <code>item1.CompareTo(item2)</code></returns>
        [Tested]
        public int Compare(T item1, T item2) { if (item1 == null) { return item2 == null ? 0 : -1; } return item1.CompareTo(item2); }

        #endregion
    }

}
