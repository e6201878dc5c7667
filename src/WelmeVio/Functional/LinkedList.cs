/*
 * Represents an eager singly linked list as a struct around a chain of cells, where a null cell
 * reference is the empty list, so the default Nil is empty. Prepending shares the existing tail's
 * cells. Building from a sequence, Select and SelectMany allocate new cells front to back, in
 * loops that keep a pointer to the last cell, so long lists do not deepen the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
    public struct LinkedList<T> : IEnumerable<T>
    {
        public static readonly LinkedList<T> Nil;
        /// <summary>
        /// Null means empty; these cells are shared with any list built from this one by Cons.
        /// </summary>
        LinkedListImpl impl;

        public LinkedList(T head, LinkedList<T> tail)
        {
            impl = new LinkedListImpl(head, tail.impl);
        }
        public LinkedList(T head) : 
            this(head, Nil)
        { }

        /// <summary>
        /// Copies the sequence eagerly. The first cell is allocated up front, and each further
        /// element gets a new cell appended after i, so cell order matches enumeration order. An
        /// empty sequence leaves impl null.
        /// </summary>
        public LinkedList(IEnumerable<T> xs)
        {
            var enumerator = xs.GetEnumerator();
            if (enumerator.MoveNext())
            {
                this.impl = new LinkedListImpl();
                var i = impl;
                while (true)
                {
                    i.head = enumerator.Current;
                    if (!enumerator.MoveNext())
                        break;
                    i.tail = new LinkedListImpl();
                    i = i.tail;
                }
            }
            else
            {
                impl = null;
            }
        }

        public LinkedList<T> Cons(T head)
        {
            return new LinkedList<T>(head, this);
        }

        public static LinkedList<T> Cons(T head, LinkedList<T> tail)
        {
            return tail.Cons(head);
        }

        private LinkedList(LinkedListImpl impl)
        {
            this.impl = impl;
        }
        public IEnumerator<T> GetEnumerator()
        {
            var i = impl;
            while (i != null) 
            {
                yield return i.head;
                i = i.tail;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public U Match<U>(Func<U> nil, Func<T, LinkedList<T>, U> cons)
        {
            if (impl == null)
                return nil();
            return cons(impl.head, new LinkedList<T>(impl.tail));
        }

        public void Match(Action nil, Action<T, LinkedList<T>> cons)
        {
            if (impl == null)
            {
                nil();
                return;
            }
            cons(impl.head, new LinkedList<T>(impl.tail));
        }
        public LinkedList<U> Select<U>(Func<T, U> f)
        {
            if (impl == null)
                return LinkedList<U>.Nil;

            // lli walks the source while i walks the copy. A new cell is added only when the
            // source has another one, so both lengths match.
            var lli = this.impl;
            var lloi = new LinkedList<U>.LinkedListImpl();
            var i = lloi;
            while(true)
            {
                i.head = f(lli.head);
                lli = lli.tail;
                if (lli == null)
                    break;
                i.tail = new LinkedList<U>.LinkedListImpl();
                i = i.tail;
            }
            return new LinkedList<U>(lloi );
        }

        public LinkedList<U> Map<U>(Func<T, U> f)
        {
            return Select(f);
        }

        public LinkedList<U> SelectMany<U>(Func<T, LinkedList<U>> f)
        {
            if (impl == null)
                return LinkedList<U>.Nil;

            var lli = this.impl;
            // lloi is a placeholder whose head stays unset. Results are appended after it and its
            // tail is returned, so mapping every element to an empty list gives Nil. Inner cells
            // are copied rather than linked, leaving f's lists unchanged. For 1, 2 with x => [x,
            // x] the result is 1, 1, 2, 2.
            var lloi = new LinkedList<U>.LinkedListImpl();
            var i = lloi;
            while (lli != null)
            {
                var fi = f(lli.head).impl;
                while (fi != null)
                {
                    i.tail = new LinkedList<U>.LinkedListImpl(fi.head, null);
                    i = i.tail;
                    fi = fi.tail;
                }
                lli = lli.tail;
            }
            return new LinkedList<U>(lloi.tail);
        }

        public LinkedList<V> SelectMany<U, V>(Func<T, LinkedList<U>> f, Func<T, U, V> g)
        {
            return this.SelectMany(t => f(t).Select(u => g(t, u)));
        }
        public static LinkedList<T> Flatten(LinkedList<LinkedList<T>> ll)
        {
            return ll.SelectMany<T>(x => x);
        }


        public bool Contains(T x)
        {
            // object.Equals uses the element's Equals override and treats two nulls as equal.
            return this.Any(y => object.Equals(y, x));
        }


        /// <summary>
        /// Fields are writable so the building loops can fill in and link cells before the list is
        /// handed out.
        /// </summary>
        private class LinkedListImpl
        {
            public T head;
            public LinkedListImpl tail;

            public LinkedListImpl(T head, LinkedListImpl tail)
            {
                this.head = head;
                this.tail = tail;
            }
            public LinkedListImpl()
            { }
        }
    }
}
