/*
 * Keeps a doubly linked list of weak references to views, newest first, so the views can be
 * enumerated without being kept alive. Enumerating unlinks any node whose view has been collected.
 */
using System;
using System.Collections.Generic;

namespace C5
{
  [Serializable]
  class WeakViewList<V> 
    where V : class
  {
    [Serializable]
    internal class Node
    {
      internal WeakReference weakview;

      internal Node prev, next;
      
      internal Node(V view)
      {
        this.weakview = new WeakReference(view);
      }
    }

    Node start;

    /// <summary>
    /// Inserts at the head and returns the node, which the caller can later pass to Remove.
    /// </summary>
    internal Node Add(V view)
    {
      Node node = new Node(view);

      if (start != null)
      {
        start.prev = node;
        node.next = start;
      }
      start = node;
      return node;
    }

    internal void Remove(Node node)
    {
      if (node == start)
      {
        start = start.next;
        if (start != null)
        {
	        start.prev = null;
        }
      }
      else 
      {
        node.prev.next = node.next;
	      if (node.next != null) 
        {
          node.next.prev = node.prev;
        }
      }
    }

    public IEnumerator<V> GetEnumerator()
    {
      Node node = start;
      while (node != null)
      {
        // A collected view gives null and its node is unlinked. The loop still reads node.next
        // afterwards, because Remove leaves the removed node's own next link intact.
        V view = node.weakview.Target as V;
        if (view == null)
        {
          Remove(node);
        }
        else 
        {
          yield return view;
        }
        node = node.next;
      }
    }
  }
}
