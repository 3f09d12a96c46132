/*
 * Event payloads for a clear operation: whether the clear was full and how many items it removed,
 * with the range variant adding an optional start position.
 */
using System;

namespace C5
{
	public class ClearedEventArgs : EventArgs
	{
		public readonly bool Full;
		public readonly int Count;

		public ClearedEventArgs(bool full, int count)
		{
			Full = full;
			Count = count;
		}

		public override string ToString()
		{
			// Count is printed before Full, the reverse of the constructor's argument order.
			return string.Format("(ClearedEventArgs {0} {1})", Count, Full);
		}
	}

	public class ClearedRangeEventArgs : ClearedEventArgs
	{
		public readonly int? Start;

		public ClearedRangeEventArgs(bool full, int count, int? start)
			: base(full, count)
		{
			Start = start;
		}

		public override string ToString()
		{
			return string.Format("(ClearedRangeEventArgs {0} {1} {2})", Count, Full, Start);
		}
	}
}
