using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Activities
{
	/// <summary>
	/// Base class for activities that are not collections of other activities.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public abstract class ActivityStandalone : Activity
	{
		#region Constructor
		/// <summary>
		/// Constructs an ActivityStandalone object.
		/// </summary>
		/// <param name="key">A unique key used to specify this Activity within an ActivityCollection.</param>
		/// <param name="description">Description of this Activity.</param>
		public ActivityStandalone(string key, string description) : base(key, description)
		{

		}
		#endregion

		#region Deserialize
		/// <summary>
		/// Constructs an Activity object during deserialization.
		/// </summary>
		/// <param name="info">The place to get the values from during deserialization.</param>
		/// <param name="context">The context being used during deserialization.</param>
		public ActivityStandalone(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
		#endregion
	}

}
