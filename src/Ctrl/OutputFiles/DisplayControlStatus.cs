/*
 * Refreshes the status view from the run's status file. Invalidate reads the file into the held
 * StatusInfo and copies its time, sample, run and overflow values into the labels. Clear puts
 * dashes back and drops the values read. GetNrOutputFiles reports the output-file count from the
 * last read.
 */
using LogStormStudio.Uc.Status;

namespace LogStormStudio.Ctrl.OutputFiles
{
	/// <summary>
	/// Shows the counters of the run's status file in the status view.
	/// </summary>
	public class DisplayControlStatus
	{
		private StatusUC                statusUC = null;
		private string                  statusFile = "";
		private StatusInfo              statusInfo = null;

		//****************************************************************************
		
		public DisplayControlStatus (ref StatusUC statusUC, ref string statusFile)
		{
			this.statusUC = statusUC;
			// Only the current reference is stored, so a later change to the caller's variable is
			// not seen; a new name must go through SetStatusFileName.
			this.statusFile = statusFile;

			statusInfo = new StatusInfo();
		}
		
		//****************************************************************************

		public void SetStatusFileName(ref string statusFile)
		{
			this.statusFile = statusFile;
		}
		
		//****************************************************************************

		public void Clear()
		{
			statusUC.elapsedTimeLabel.Content = "-";
			statusUC.numberOfSamplesLabel.Content = "-";
			statusUC.runsLabel.Content = "-";
			statusUC.overflowsLabel.Content = "-";

			// With a fresh StatusInfo, GetNrOutputFiles no longer returns the count from the
			// previous read.
			statusInfo = new StatusInfo();
		}
		
		//****************************************************************************
		
		public void Invalidate ()
		{
			// The file is read again on every call, so the labels show its state at this moment.
			new ReadStatusFile().ReadFile(statusFile, ref statusInfo);

			statusUC.elapsedTimeLabel.Content = statusInfo.Time;
			// Plain decimal: the text is read back as the sample count elsewhere.
			statusUC.numberOfSamplesLabel.Content = statusInfo.NrOfSamples.ToString();
			statusUC.runsLabel.Content = statusInfo.Runs;
			statusUC.overflowsLabel.Content = statusInfo.OverFlows.ToString();
		}
		
		//****************************************************************************

		public uint GetNrOutputFiles()
		{
			return statusInfo.NrOutputFiles;
		}
	}
}
