using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LogStormStudio.Wnd.GTKWave
{
    /// <summary>
    /// A probe group name as shown in the GTKWave window's group lists.
    /// </summary>
    public class Item
    {
        private string name;

        public Item(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }
    }

    public class ItemList : ObservableCollection<Item>
    {
        /// <summary>
        /// Items are compared by name, so a new Item with a listed name counts as listed.
        /// </summary>
        public bool ItemInList(Item item)
        {
            foreach (Item listed in this)
            {
                if (listed.Name == item.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts by name in place; Move keeps the bound views on the same collection.
        /// </summary>
        public void Sort()
        {
            List<Item> sorted = this.OrderBy(item => item.Name).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = this.IndexOf(sorted[i]);
                if (oldIndex != i)
                {
                    this.Move(oldIndex, i);
                }
            }
        }
    }

    public class AvailableItems : ItemList
    {
    }

    public class SelectedItems : ItemList
    {
    }
}
