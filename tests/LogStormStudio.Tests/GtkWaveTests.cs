using System.Linq;
using LogStormStudio.Wnd.GTKWave;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// The GTKWave export's WPF-free part: the group lists of the GTKWave window. WriteVcdFile and
    /// WriteSavFile take the main window, and I2CGtkWaveVcd names MessageBox on its file path, so
    /// they cannot run here.
    /// </summary>
    public class GtkWaveTests
    {
        // As GTKWave.UpdateAvailableGroups: a name in either list is not added again, and the
        // available list is sorted in place (the ListView stays bound to the same collection).
        [Fact]
        public void ItemList_MatchesByNameAndSortsInPlace()
        {
            AvailableItems available = new AvailableItems();
            SelectedItems selected = new SelectedItems();
            available.Add(new Item("data"));
            available.Add(new Item("addr"));
            available.Add(new Item("ctrl"));
            selected.Add(new Item("clk"));

            Assert.True(available.ItemInList(new Item("addr")));
            Assert.True(selected.ItemInList(new Item("clk")));
            Assert.False(available.ItemInList(new Item("clk")));

            Item data = available[0];
            available.Sort();

            Assert.Equal(new[] { "addr", "ctrl", "data" }, available.Select(item => item.Name).ToArray());
            Assert.Same(data, available[2]);
        }
    }
}
