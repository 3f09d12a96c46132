using System.Collections.ObjectModel;

namespace LogStormStudio.Decoders.Wnd
{
	/// <summary>
	/// Observable collection of DefinedDecoder items, so bound WPF views update.
	/// </summary>
	public class DefinedDecodersList : ObservableCollection<DefinedDecoder>
	{
	}
}
