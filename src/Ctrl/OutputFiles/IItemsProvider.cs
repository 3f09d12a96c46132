using System.Collections.Generic;

namespace LogStormStudio.Ctrl.OutputFiles
{
	/// <summary>
	/// Supplies the items of a VirtualizingCollection: the total count, and a page of items from
	/// an index on.
	/// </summary>
	public interface IItemsProvider<T>
	{
		int FetchCount();

		IList<T> FetchRange(int startIndex, int count);
	}
}
