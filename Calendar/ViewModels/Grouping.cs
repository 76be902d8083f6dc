/*
 * Observable collection carrying a string Key for grouped lists. Items are added through the
 * protected Items list, so construction raises no change events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calendar.ViewModels
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public string Key { get; private set; }

        public Grouping(string key, IEnumerable<T> items)
        {
            Key = key;

            foreach (T itm in items)
                Items.Add(itm);
        }
    }
}
