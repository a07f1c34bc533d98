using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Shared.Extention
{
    public static class EnumerableExtention
    {
        /// <summary>
        /// Copies the sequence into a new ObservableCollection, keeping its order.
        /// </summary>
        public static ObservableCollection<T> ToCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
