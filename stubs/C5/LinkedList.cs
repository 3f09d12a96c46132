// Plain stand-in for the C5 collection library's LinkedList: hands the work to the BCL's
// System.Collections.Generic.LinkedList.
namespace C5
{
    public class LinkedList<T>
    {
        private System.Collections.Generic.LinkedList<T> list = new System.Collections.Generic.LinkedList<T>();

        public int Count
        {
            get { return list.Count; }
        }

        public T First
        {
            get { return list.First.Value; }
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Removes and returns the item at index.
        /// </summary>
        public T RemoveAt(int index)
        {
            var node = list.First;
            for (int i = 0; i < index; i++)
                node = node.Next;

            list.Remove(node);
            return node.Value;
        }

        /// <summary>
        /// Appends the item at the end; always true.
        /// </summary>
        public bool Add(T item)
        {
            list.AddLast(item);
            return true;
        }
    }
}
