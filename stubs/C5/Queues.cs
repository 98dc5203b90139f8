// Stand-in for the C5 generic collection library (namespace C5), written from this project's callers; it is
// not the vendor's code. IQueue<T>/CircularQueue<T> are a first-in first-out queue on a circular array that
// grows when full, read by index from the front; IPriorityQueue<T>/IntervalHeap<T> hand out the smallest item
// first by the given comparer (a binary heap: the callers only add and take the minimum).

using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    /// <summary>
    /// A first-in first-out queue whose items can be read by their index from the front.
    /// </summary>
    public interface IQueue<T> : IEnumerable<T>
    {
        int Count { get; }
        bool IsEmpty { get; }
        T this[int index] { get; }
        void Enqueue(T item);
        T Dequeue();
        void Clear();
        void Apply(Action<T> action);
    }

    /// <summary>
    /// A queue on a circular array; the array doubles when it is full.
    /// </summary>
    public class CircularQueue<T> : IQueue<T>
    {
        private T[] array;
        private int front;
        private int count;

        public CircularQueue() : this(8)
        {
        }

        public CircularQueue(int capacity)
        {
            this.array = new T[capacity < 1 ? 1 : capacity];
        }

        public int Count
        {
            get { return this.count; }
        }

        public bool IsEmpty
        {
            get { return this.count == 0; }
        }

        /// <summary>
        /// The item at <paramref name="index"/> from the front (0 is the next to be dequeued).
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= this.count)
                {
                    throw new IndexOutOfRangeException();
                }
                return this.array[(this.front + index) % this.array.Length];
            }
        }

        public void Enqueue(T item)
        {
            if (this.count == this.array.Length)
            {
                var larger = new T[this.array.Length * 2];
                for (int i = 0; i < this.count; ++i)
                {
                    larger[i] = this.array[(this.front + i) % this.array.Length];
                }
                this.array = larger;
                this.front = 0;
            }
            this.array[(this.front + this.count) % this.array.Length] = item;
            ++this.count;
        }

        public T Dequeue()
        {
            if (this.count == 0)
            {
                throw new InvalidOperationException("Queue is empty");
            }
            var item = this.array[this.front];
            this.array[this.front] = default(T);
            this.front = (this.front + 1) % this.array.Length;
            --this.count;
            return item;
        }

        public void Clear()
        {
            Array.Clear(this.array, 0, this.array.Length);
            this.front = 0;
            this.count = 0;
        }

        /// <summary>
        /// Calls <paramref name="action"/> on each item, front first.
        /// </summary>
        public void Apply(Action<T> action)
        {
            for (int i = 0; i < this.count; ++i)
            {
                action(this[i]);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < this.count; ++i)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// A collection that hands out its smallest item first.
    /// </summary>
    public interface IPriorityQueue<T>
    {
        int Count { get; }
        bool Add(T item);
        T DeleteMin();
    }

    /// <summary>
    /// A priority queue ordered by a comparer.
    /// </summary>
    public class IntervalHeap<T> : IPriorityQueue<T>
    {
        private readonly List<T> heap = new List<T>();
        private readonly IComparer<T> comparer;

        public IntervalHeap(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        public int Count
        {
            get { return this.heap.Count; }
        }

        public bool Add(T item)
        {
            this.heap.Add(item);
            int i = this.heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (this.comparer.Compare(this.heap[i], this.heap[parent]) >= 0)
                {
                    break;
                }
                this.Swap(i, parent);
                i = parent;
            }
            return true;
        }

        /// <summary>
        /// Removes and returns the smallest item.
        /// </summary>
        public T DeleteMin()
        {
            if (this.heap.Count == 0)
            {
                throw new InvalidOperationException("Heap is empty");
            }
            var min = this.heap[0];
            int last = this.heap.Count - 1;
            this.heap[0] = this.heap[last];
            this.heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int left = 2 * i + 1;
                int right = left + 1;
                int smallest = i;
                if (left < this.heap.Count && this.comparer.Compare(this.heap[left], this.heap[smallest]) < 0)
                {
                    smallest = left;
                }
                if (right < this.heap.Count && this.comparer.Compare(this.heap[right], this.heap[smallest]) < 0)
                {
                    smallest = right;
                }
                if (smallest == i)
                {
                    break;
                }
                this.Swap(i, smallest);
                i = smallest;
            }
            return min;
        }

        private void Swap(int a, int b)
        {
            var t = this.heap[a];
            this.heap[a] = this.heap[b];
            this.heap[b] = t;
        }
    }
}
