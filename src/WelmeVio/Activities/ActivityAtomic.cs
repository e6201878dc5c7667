using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	/// <summary>
	/// An activity that represents a single, atomic action.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ActivityAtomic : ActivityStandalone
	{

		#region Constructor

		/// <summary>
		/// Constructs an ActivityAtomic object.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		public ActivityAtomic(string key, string description) : base(key, description)
		{

		}
		#endregion

		#region Deserialize
		/// <summary>
		/// Constructs an Activity object during deserialization.
		/// </summary>
		/// <param name="info">The place to get the values from during deserialization.</param>
		/// <param name="context">The context being used during deserialization.</param>
		public ActivityAtomic(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
		#endregion
	}

}
