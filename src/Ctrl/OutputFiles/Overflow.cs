/*
 * Pairs an overflow number with a line number, both unsigned 64-bit, behind plain get/set
 * properties. OverflowList is an ObservableCollection of these pairs, so list bindings are
 * notified when entries are added or removed.
 */
using System;
using System.Collections.ObjectModel;

namespace LogStormStudio.Ctrl.OutputFiles
{
	public class Overflow
	{
		//****************************************************************************

		private UInt64 overflowNr;
		private UInt64 lineNr;
		
		//****************************************************************************

		public Overflow (UInt64 overflowNr, UInt64 lineNr)
		{
			// The constructor assigns through the properties, which store the values unchanged.
			OverflowNr = overflowNr;
			LineNr = lineNr;
		}
		
		//****************************************************************************
		
		public UInt64 OverflowNr
		{
			get
			{
				return overflowNr;
			}
			set
			{
				overflowNr = value;
			}
		}
		
		//****************************************************************************
		
		public UInt64 LineNr
		{
			get
			{
				return lineNr;
			}
			set
			{
				lineNr = value;
			}
		}
	}
	
	//****************************************************************************
	
	public class OverflowList : ObservableCollection<Overflow>
	{
	}
}
