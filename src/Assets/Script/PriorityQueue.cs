using System.Collections.Generic;

namespace Assets.Script
{
    /// <summary>
    /// Pop gives the item the comparer ranks highest. The graph's comparers read costs that keep
    /// changing after an item is pushed, so Pop looks over every item instead of trusting an order
    /// kept since the push.
    /// </summary>
    public class PriorityQueue<T>
    {
        private readonly IComparer<T> comparer;
        private readonly List<T> items = new List<T>();

        public PriorityQueue(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Push(T item)
        {
            items.Add(item);
        }

        public T Pop()
        {
            int best = 0;
            for (int i = 1; i < items.Count; i++)
            {
                if (comparer.Compare(items[i], items[best]) > 0)
                {
                    best = i;
                }
            }
            T top = items[best];
            int last = items.Count - 1;
            items[best] = items[last];
            items.RemoveAt(last);
            return top;
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
