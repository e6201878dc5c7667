/*
 * Holds the detail level, both as the stream's header object and as the formatter's context data;
 * it is marked Serializable so the header can be written.
 */
using System;

namespace WelmeVio.Serialization
{
	/// <summary>
	/// This class is passed to the serializer as a sentinel
	/// for the consumers down the line who need to know
	/// what level of serialization is occurring or expected
	/// </summary>
	[Serializable]
	public class DetailLevelSerializationContext
	{
		private DetailLevel detailLevel;

		public DetailLevel DetailLevel	
		{	
			get
			{
				return detailLevel;
			}
			set
			{
				detailLevel = value;
			}
		}

		public DetailLevelSerializationContext() : base()
		{
			// A parameterless instance carries DetailLevel.None.
			detailLevel = DetailLevel.None;
		}

		public DetailLevelSerializationContext( DetailLevel detailLevel ) 
		{
			this.detailLevel = detailLevel;
		}
	}
}
