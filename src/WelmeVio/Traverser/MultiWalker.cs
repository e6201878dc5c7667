/*
 * Runs several walkers one after another as if they were one. Walk lazily yields each child's
 * results in list order, and WalkWithEvents calls CopyEvents on each child just before walking it.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
	[Serializable]
	public class MultiWalker : Walker
	{
		List<Walker> walkers;

		public MultiWalker(IEnumerable<Walker> walkers)
		{
			// Copies the input into a new list, so Add changes only this walker's set.
			this.walkers = new List<Walker>(walkers);
		}

		public MultiWalker(params Walker[] walkers)
			: this(walkers as IEnumerable<Walker>)
        {
        }

		public void Add(Walker walker)
		{
			walkers.Add(walker);
		}

        public override IEnumerable<Walker.WalkResult> Walk(bool topDown)
        {
			foreach(Walker w in walkers)
				foreach(Walker.WalkResult res in w.Walk(topDown))
					yield return res;
		}

		public override void WalkWithEvents()
		{
			foreach(var w in walkers)
			{
				CopyEvents(w);
				w.WalkWithEvents();
			}
		}
	}
}
