/*
 * Orders boxed ints ascending by subtraction, so Compare(3, 7) returns -4 and 3 sorts first.
 */
using System.Collections;

namespace WelmeVio.Data.Synchronization
{	
	internal class AscendingIntComparer : IComparer 
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			int xInt = (int)x;
			int yInt = (int)y;

			return xInt - yInt;
		}

		#endregion
	}
}
