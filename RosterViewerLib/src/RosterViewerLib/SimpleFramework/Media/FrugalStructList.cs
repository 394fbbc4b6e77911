using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A growing list of small values, such as gradient stops or dash lengths.
    /// </summary>
    public class FrugalStructList<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[int index] => items[index];

        public void Add(T item)
        {
            items.Add(item);
        }
    }
}
