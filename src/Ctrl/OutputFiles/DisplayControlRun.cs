/*
 * Shows the contents of a run file cache in a run list view. The constructor builds a run list and
 * a provider over the cache once, then binds a virtualizing collection over that provider as the
 * view's DataContext. Clear detaches the view from its data. Invalidate binds a fresh collection
 * over the same provider.
 */
using System.Windows.Controls;
using System.Windows;

using LogStormStudio.Uc.Result;

namespace LogStormStudio.Ctrl.OutputFiles
{
	public class DisplayControlRun
	{
		private RunList                 runList = null;
		private RunUC                   runUC = null;
		private FileCacheRunProvider    fileCacheRunProvider = null;

		//****************************************************************************
		
		public DisplayControlRun (ref RunUC runUC, ref FileCacheRun fileCacheRun)
		{
			this.runUC = runUC;

			// The provider receives this list by ref, so this instance and the provider share the
			// same list object.
			runList = new RunList();

			// Create new provider
			fileCacheRunProvider = new FileCacheRunProvider(ref fileCacheRun, ref runList);
			
			VirtualizingCollection<Run> runCollection = new VirtualizingCollection<Run>(fileCacheRunProvider);

			// show it on form    
			runUC.runListView.DataContext = runCollection;
		}
		
		//****************************************************************************

		public void Clear()
		{
			runUC.runListView.DataContext = null;
		}
		
		//****************************************************************************
		
		public void Invalidate ()
		{
			// Only the collection is replaced; the provider and run list come from the constructor
			// and are reused here.
			VirtualizingCollection<Run> runCollection = new VirtualizingCollection<Run>(fileCacheRunProvider);
			runUC.runListView.DataContext = runCollection;
		}
	}
}
