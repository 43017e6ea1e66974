// Stand-in for the BelsaTra.Utils library: only the members this component calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;

namespace BelsaTra.Utils
{
    /// <summary>The UI thread's dispatcher: the dispatcher of the thread that starts the component.</summary>
    public static class UIDispatcher
    {
        public static Dispatcher Dispatcher { get; set; }
    }

    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Replaces the contents with the given set and raises one Reset notification.
        /// </summary>
        public void AddRangeWithoutCleaning(IEnumerable<T> items)
        {
            Items.Clear();
            foreach (T item in items)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
