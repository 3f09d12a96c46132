/*
 * Event argument types that pair an item with either its position or a count, using read-only
 * fields fixed by the constructor.
 */
using System;

namespace C5
{
	public class ItemAtEventArgs<T> : EventArgs
	{ 
    public readonly T Item;

    public readonly int Index;

    public ItemAtEventArgs(T item, int index)
		{
			Item = item; Index = index;
		}

    public override string ToString()
    {
      // Prints the number before the quoted item, so index 3 and item "a" give (ItemAtEventArgs 3
      // 'a').
      return string.Format("(ItemAtEventArgs {0} '{1}')", Index, Item);
    }
	}

	public class ItemCountEventArgs<T> : EventArgs
	{ 
    public readonly T Item;

    public readonly int Count;

    public ItemCountEventArgs(T item, int count)
		{
			Item = item; Count = count;
		}

    public override string ToString()
    {
      return string.Format("(ItemCountEventArgs {0} '{1}')", Count, Item);
    }
	}
}
