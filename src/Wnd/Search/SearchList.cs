/*
 * Observable list of search patterns, so bound combo boxes see changes to the history.
 */
using System.Collections.ObjectModel;

namespace LogStormStudio.Wnd.Search
{
    public class SearchList : ObservableCollection<string>
    {
        public SearchList()
            : base()
        {
        }
    }

}
