using System;
using System.Collections.ObjectModel;

namespace LogStormStudio.Ctrl.OutputFiles
{
	/// <summary>
	/// Pairs a run number with the line number where the run starts. RunList notifies bound views
	/// when entries are added or removed. Changing a property here raises no notification.
	/// </summary>
	public class Run
	{
		//****************************************************************************

		private UInt64 runNr;
		private UInt64 lineNr;
		
		//****************************************************************************

		public Run (UInt64 runNr, UInt64 lineNr)
		{
			RunNr = runNr;
			LineNr = lineNr;
		}
		
		//****************************************************************************
		
		public UInt64 RunNr
		{
			get
			{
				return runNr;
			}
			set
			{
				runNr = value;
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
	
	public class RunList : ObservableCollection<Run>
	{
	}
}
