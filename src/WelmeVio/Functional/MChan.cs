using System;
using System.Collections.Generic;

namespace WelmeVio.Functional
{
	/// <summary>
	/// Mutable unbounded unidirectional channel: 
	/// <c>consumer &lt;- M0Chan &lt;- producer0
	///          M1Chan &lt;- producer1
	///          ...</c>
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class MChan<T>: AMVar<T>
	{
		/// <summary>
		/// Linked-list node. next is the hole that the following item will be put into.
		/// </summary>
		private class ChItem: IDisposable
		{
			public readonly T item;
			public readonly MVar<ChItem> next;

			public ChItem(T item, MVar<ChItem> next)
			{
				this.item = item;
				this.next = next;
			}

			public void Dispose()
			{
				foreach (ChItem ci in next.TryTake())
					ci.Dispose();
				next.Dispose();
			}
		}

		/// <summary>
		/// takeVar holds the read-end hole and putVar the write-end hole. In an empty channel both
		/// refer to the same hole.
		/// </summary>
		private readonly MVar<MVar<ChItem>> takeVar, putVar;

		/// <summary>
		/// Creates a new channel
		/// </summary>
		public MChan()
		{
			var newHole = new MVar<ChItem>();
			takeVar = new MVar<MVar<ChItem>>(newHole);
			putVar = new MVar<MVar<ChItem>>(newHole);
		}

		/// <summary>
		/// Creates a new channel and populates it with some data
		/// </summary>
		/// <param name="items"></param>
		public MChan(IEnumerable<T> items): this()
		{
			PutRange(items);
		}

		private MChan(MVar<MVar<ChItem>> takeVar, MVar<MVar<ChItem>> putVar)
		{
			this.takeVar = takeVar;
			this.putVar = putVar;
		}

		/// <summary>
		/// Retrieves the next item stored in channel
		/// </summary>
		/// <returns></returns>
		public override T Take()
		{
			return takeVar.Modify(readEnd => {
				try {
					// Read leaves the hole full rather than taking from it.
					ChItem item = readEnd.Read();
					return Tuple.Create(item.next, item.item);
				} finally {
					readEnd.Dispose();
				}
			});
		}

		/// <summary>
		/// Inserts an item into a channel
		/// </summary>
		/// <param name="item"></param>
		public override void Put(T item)
		{
			// The new hole is allocated before entering putVar, so the putVar hold covers only
			// linking the node.
			var newHole = new MVar<ChItem>();
			putVar.Modify_(oldHole => {
				oldHole.Put(new ChItem(item, newHole));
				return newHole;
			});
		}

		/// <summary>
		/// Creates a new read channel for an existing (allocated with new) channel end-point
		/// <para>Write (producer, ``front'' of queue) end-point keeps intact, 
		/// but read (consumer, ``back'' of queue) end-point becomes a distinct channel</para>
		/// </summary>
		/// <returns></returns>
		public MChan<T> Dup()
		{
			// The duplicate starts at the current write end, so it sees only items put after this
			// call. It shares putVar with this channel.
			return new MChan<T>(new MVar<MVar<ChItem>>(putVar.Read()), putVar);
		}

		private static void disposeVar(MVar<MVar<ChItem>> mmv)
		{
			foreach (MVar<ChItem> v in mmv.TryTake())
			{
				foreach (ChItem ci in v.TryTake())
					ci.Dispose();
				v.Dispose();
			}
			// Each variable is enumerated with non-blocking takes, so a hole that is still empty
			// is skipped here.
			mmv.Dispose();
		}

		/// <summary>
		/// Disposes MChan correctly (i.e. disposes all managed variables)
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
				return;
			disposeVar(putVar);
			disposeVar(takeVar);
		}
	}
}
