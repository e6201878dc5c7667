using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Mutable buffer of fixed size
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class MBuffer<T>: AMVar<T>
	{
		/// <summary>
		/// Ring of single-slot variables. A full slot holds an item. takeVar and putVar hold the
		/// next index to read and to write; they are separate so that producers and consumers lock
		/// independently.
		/// </summary>
		readonly MVar<T>[] buffer;
		readonly MVar<int> takeVar, putVar;

		/// <summary>
		/// Create an empty buffer of size <paramref name="size">size</paramref>
		/// <para>i.e. producers that try to put the new element into a full buffer are blocked 
		/// until a consumer removes an element from the buffer.
		/// </para>
		/// </summary>
		/// <param name="size"></param>
		public MBuffer(int size)
		{
			// size must be positive, because next() takes the index modulo buffer.Length.
			buffer = new MVar<T>[size];
			for (int i = 0; i < size; i++)
				buffer[i] = new MVar<T>();
			takeVar = new MVar<int>(0);
			putVar = new MVar<int>(0);
		}

		/// <summary>
		/// Creates a buffer of size of given collection, and populates it with given collection data
		/// </summary>
		/// <param name="items"></param>
		public MBuffer(ICollection<T> items)
			: this(items.Count)
		{
			// After this the buffer is full, so the next Put blocks until a Take.
			PutRange(items);
		}

		/// <summary>
		/// Implements a pop (dequeue) operation of buffer
		/// </summary>
		/// <returns></returns>
		public override T Take()
		{
			// The take index stays held while waiting on the slot. Other takers queue behind it,
			// but puts proceed through putVar.
			return takeVar.Modify(i => {
				T val = buffer[i].Take();
				return Tuple.Create(next(i), val);
			});
		}

		/// <summary>
		/// Non-blocking take.
		/// Implements a pop (dequeue) operation of buffer.
		/// <para>
		/// If the buffer is empty, returns Nothing.
		/// Otherwise the taken value is returned and the take position moves to the next slot.</para>
		/// </summary>
		/// <returns></returns>
		public Maybe<T> TryTake()
		{
			return takeVar.Modify(i => {
				// The index advances only when an item was taken, so polling an empty buffer keeps
				// the position.
				Maybe<T> val = buffer[i].TryTake();
				if (!val.IsEmpty)
					i = next(i);
				return Tuple.Create(i, val);
			});
		}

		/// <summary>
		/// Implements a push (enqueue) operation in buffer or wait for the buffer to empty
		/// </summary>
		/// <param name="item"></param>
		public override void Put(T item)
		{
			putVar.Modify_(i => {
				// Blocks while this slot is still full. Other putters wait on putVar meanwhile.
				buffer[i].Put(item);
				return next(i);
			});
		}

		/// <summary>
		/// Non-blocking put operation.
		/// Implements a push (enqueue) operation in buffer.
		/// <para>
		/// Returns true if the next slot was empty and the item was stored; 
		/// the put position then moves to the next slot.
		/// </para>
		/// </summary>
		/// <param name="item"></param>
		public bool TryPut(T item)
		{
			return putVar.Modify(i => {
					return buffer[i].TryPut(item) ? Tuple.Create(next(i), true) : Tuple.Create(i, false);
			});
		}

		private int next(int i)
		{
			// Wraps around. Example with size 3: 0 -> 1 -> 2 -> 0.
			return (i + 1) % buffer.Length;
		}

		/// <summary>
		/// Disposes MBuffer correctly (i.e. disposes all managed variables)
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// When called from a finalizer, other objects are not touched.
			if (!disposing)
				return;
			putVar.Dispose();
			takeVar.Dispose();

			foreach (var v in buffer)
				v.Dispose();
		}
	}
}
