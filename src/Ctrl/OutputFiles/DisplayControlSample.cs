/*
 * Shows the contents of a sample file cache in a sample list view. The constructor creates the
 * sample list and a provider over the cache, then binds a virtualizing collection over that
 * provider as the view's DataContext. Clear unbinds the view. Invalidate binds a new collection
 * over the same provider and list.
 */
using System.Windows.Controls;
using System.Windows;

using LogStormStudio.Uc.Result;

namespace LogStormStudio.Ctrl.OutputFiles
{
	internal class DisplayControlSample
	{
		/// <summary>
		/// This is the same list handed to the provider below, and both are public fields.
		/// </summary>
		public  SampleList               sampleList = null;
		private SampleUC                 sampleUC = null;
		public  FileCacheSampleProvider  fileCacheProvider = null;
		
		//****************************************************************************
		
		public DisplayControlSample (ref SampleUC sampleUC, ref FileCacheSample fileCacheSample)
		{
			this.sampleUC = sampleUC;

			sampleList = new SampleList();

			// Create new provider
			fileCacheProvider = new FileCacheSampleProvider(ref fileCacheSample, ref sampleList);
			VirtualizingCollection<Sample> sampleCollection = new VirtualizingCollection<Sample>(fileCacheProvider);

			// show it on form    
			sampleUC.sampleListView.DataContext = sampleCollection;
		}

		//****************************************************************************

		public void Clear()
		{
			sampleUC.sampleListView.DataContext = null;
		}
		
		//****************************************************************************

		public void Invalidate ()
		{
			// A new collection over the constructor's provider; the earlier collection is simply
			// dropped from the view.
			VirtualizingCollection<Sample> sampleCollection = new VirtualizingCollection<Sample>(fileCacheProvider);
			sampleUC.sampleListView.DataContext = sampleCollection;
		}
	}
}
