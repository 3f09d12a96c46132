using System;using System.Threading;

using System.Collections.Generic;

namespace C5{
	/// <summary>
	/// Wrapper comparer, which wraps a comparison delegate.
	/// </summary>
    [Serializable]
    public class DelegateComparer<T> : IComparer<T>
	{
        #region Events - none

        #endregion

        #region Fields - private

        /// <summary>
        /// Set once in the constructor and never checked again, so Compare relies on the
        /// constructor's null check.
        /// </summary>
        private readonly Comparison<T> cmp;

        #endregion

        #region Constructor
        /// <summary>
        /// Create a wrapper comparer wrapping a comparison delegate. 
        /// <para> If <code>comparison</code> is null
        /// a <tt>NullReferenceException</tt> is thrown.
        /// </para>
        /// </summary>
        public DelegateComparer(Comparison<T> comparison){
            // Rejecting null here makes a bad delegate fail at construction instead of at the
            // first Compare call.
            if (comparison == null)
            {
                throw new NullReferenceException("Comparison cannot be null");
            }
            cmp = comparison;
        }	

        #endregion

        #region Public methods

		/// <summary>
		/// Compare item1 to item2 using the comparison delegate given at construction time.
		/// </summary>
		public int Compare(T item1,T item2){ return cmp(item1, item2); }

		#endregion

        #region Properties - none
        #endregion

	}

}
