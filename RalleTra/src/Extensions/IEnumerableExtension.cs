/*
 * Copies a sequence into a new ObservableCollection in enumeration order. Later changes to the
 * source are not reflected, and a null source throws when enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalleTra.Extensions
{
    public static class IEnumerableExtension
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            ObservableCollection<T> collection = new ObservableCollection<T>();

            foreach (T obj in enumerable)
            {
                collection.Add(obj);
            }

            return collection;
        }
    }
}
