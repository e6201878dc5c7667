using System;
using System.Collections.Generic;

namespace WelmeVio.Core.Trie
{
    /// <summary>
    /// Prefix tree of strings, each holding the values added under it. A name added many times is
    /// stored once; Keys and ToDictionary list the names in ordinal order.
    /// </summary>
    public class Trie<T>
    {
        private class Node
        {
            public readonly SortedDictionary<char, Node> Children = new SortedDictionary<char, Node>();
            public List<T> Values;
        }

        private readonly Node root = new Node();

        public void Add(string key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            var node = root;
            foreach (var c in key)
            {
                Node child;
                if (!node.Children.TryGetValue(c, out child))
                {
                    child = new Node();
                    node.Children.Add(c, child);
                }
                node = child;
            }
            if (node.Values == null)
            {
                node.Values = new List<T>();
            }
            node.Values.Add(value);
        }

        public IEnumerable<string> Keys
        {
            get
            {
                foreach (var pair in Walk())
                {
                    yield return pair.Key;
                }
            }
        }

        public SortedDictionary<string, List<T>> ToDictionary()
        {
            var result = new SortedDictionary<string, List<T>>(StringComparer.Ordinal);
            foreach (var pair in Walk())
            {
                result.Add(pair.Key, pair.Value);
            }
            return result;
        }

        private IEnumerable<KeyValuePair<string, List<T>>> Walk()
        {
            var prefix = new System.Text.StringBuilder();
            var stack = new Stack<KeyValuePair<Node, IEnumerator<KeyValuePair<char, Node>>>>();
            if (root.Values != null)
            {
                yield return new KeyValuePair<string, List<T>>(string.Empty, root.Values);
            }
            stack.Push(new KeyValuePair<Node, IEnumerator<KeyValuePair<char, Node>>>(root, root.Children.GetEnumerator()));
            while (stack.Count > 0)
            {
                var children = stack.Peek().Value;
                if (!children.MoveNext())
                {
                    stack.Pop();
                    if (prefix.Length > 0)
                    {
                        prefix.Length -= 1;
                    }
                    continue;
                }
                var child = children.Current.Value;
                prefix.Append(children.Current.Key);
                if (child.Values != null)
                {
                    yield return new KeyValuePair<string, List<T>>(prefix.ToString(), child.Values);
                }
                stack.Push(new KeyValuePair<Node, IEnumerator<KeyValuePair<char, Node>>>(child, child.Children.GetEnumerator()));
            }
        }
    }
}
