/*
 * Keeps one lazily created shared blackboard and exposes its BareMetal entry as a static nullable
 * property that reads and writes that instance.
 */
using System.Runtime.CompilerServices;

using WelmeVio.Globalization;
using WelmeVio.Collections;
using WelmeVio.UserId;
using WelmeVio.Custom;

namespace WelmeVio.BA.Blackboards
{
	#region JobBlackboard
	public class JobBlackboard : Blackboard
	{
		private JobBlackboard( )
			: base( )
		{ }//JobBlackboard .ctor

		#region Singleton
		/// <summary>
		/// A synchronized static method locks the type, so concurrent first calls cannot create two
		/// instances.
		/// </summary>
		[MethodImpl( MethodImplOptions.Synchronized )]
		public static JobBlackboard GetInstance( )
		{
			if( _blackboard == null )
			{
				_blackboard = new JobBlackboard( );
			}
			return _blackboard;
		}//GetInstance
		#endregion Singleton


		#region Properties

		public static readonly BlackboardProperty<bool> BareMetalProperty = new BlackboardProperty<bool>( );
		public static bool? BareMetal
		{
			get { return GetInstance( ).Get<bool>( BareMetalProperty ); }
			set
			{
				// Assigning null calls UnSet instead of storing a value, and a non-null value goes
				// to Set unwrapped.
				if( value.HasValue )
					GetInstance( ).Set<bool>( BareMetalProperty, value.Value );
				else
					GetInstance( ).UnSet<bool>( BareMetalProperty );
			}//set
		}//BareMetal

		#endregion Properties


		#region Fields
		/// <summary>
		/// Stays null until the first GetInstance call, which any BareMetal access makes.
		/// </summary>
		private static JobBlackboard _blackboard = null;
		#endregion Fields
	}//class JobBlackboard
	#endregion JobBlackboard
}//namespace
