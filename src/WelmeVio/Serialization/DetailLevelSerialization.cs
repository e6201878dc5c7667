/*
 * Writes and reads SOAP streams holding two objects in a row: a DetailLevelSerializationContext
 * header with the detail level, then the payload, serialized with that level in the formatter's
 * StreamingContext. Deserialize reads the header first, checks that every bit the caller expects
 * is in the stream's level, then reads the payload with the header's level in the context.
 * Serializable classes get the level with GetDesiredDetailLevelFromContext and pass it to
 * SetSerializationData or GetSerializationData. Those methods use reflection to copy only
 * attributed fields whose DetailLevelAttribute shares a bit with the level. Writer and reader
 * touch the same fields only when both get the same level, which Deserialize ensures by passing on
 * the header's own level.
 */
using System;
using System.IO;
using System.Reflection;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

namespace WelmeVio.Serialization
{
	/// <summary>
	/// This class is a wrapper class that allows for
	/// partial serialization/deserialization on custom classes
	/// serialized by a SOAP Serializer.
	/// 
	/// It does this by stuffing a detailed serialization context
	/// object in the first serialized area of the stream and letting
	/// Serialization/Deserialization proceed from there.
	/// 
	/// When deserializing, it simply checks this value to determine
	/// the level if serialized information that exists.
	/// 
	/// Subclasses, then, can serialize/deserialize at a given detail level 
	/// and allow the custom objects being serialized to know what level of 
	/// detail is expected, either from the stream context.
	/// </summary>
	[Serializable]
	public class DetailLevelSerialization
	{
		/// <summary>
		/// Serializes the given object on the provided stream
		/// with the given DetailLevel sentinel
		/// </summary>
		/// <param name="objectToSerialize"></param>
		/// <param name="stream"></param>
		static public void Serialize( object objectToSerialize, Stream stream )
		{
			// Defaults to DetailLevel.LowToHigh, so both the header and the payload's context
			// carry that level.
			Serialize( objectToSerialize, stream, DetailLevel.LowToHigh );
		}

		/// <summary>
		/// Serializes the given object on the provided stream
		/// with the given DetailLevel sentinel
		/// </summary>
		/// <param name="objectToSerialize"></param>
		/// <param name="stream"></param>
		/// <param name="detailLevel"></param>
		static public void Serialize( object objectToSerialize, Stream stream, DetailLevel detailLevel )
		{
			// Checked before the formatter is created, so nothing is written to a stream that
			// can't take it.
			if( stream.CanWrite == false )
			{
				throw new ArgumentException( "Can't write to this stream" );
			}

			// One formatter writes both objects back to back; the header must come first because
			// Deserialize reads it first and casts it.
			IFormatter formatter = new SoapFormatter();
			// now, serialize an empty detail level serialization context as the first
			// item to let the consumer know the detail level we're serializing as
			// NOTE: we have to do this because the F'ing context can't be passed 
			//	into the serializer directly - but is revealed on deserialization
			//	once the serializer has already started the deserialization - this means
			//	we can't just check the context and create our own serializer, 
			//	we have to serialize two objects like this - which is annoying.
			formatter.Serialize( stream, new DetailLevelSerializationContext( detailLevel ) );

			// The context is set only after the header is written, so only the payload's
			// GetObjectData calls see the level through StreamingContext.Context.
			formatter.Context = new StreamingContext( StreamingContextStates.All, new DetailLevelSerializationContext( detailLevel ) );
			formatter.Serialize( stream, objectToSerialize );
		}


		/// <summary>
		/// Deserializes the given object on the provided stream
		/// for whatever the reading context decides is desired
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		static public object Deserialize( Stream stream )
		{
			// DontCare skips the level check and passes on whatever level the stream's header
			// holds.
			return Deserialize( stream, DetailLevel.DontCare );
		}

		/// <summary>
		/// Deserializes the given object on the provided stream
		/// for only the expected detail level
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		static public object Deserialize( Stream stream, DetailLevel expectedDetail )
		{
			if( stream.CanRead == false )
			{
				throw new ArgumentException( "Can't read from this stream" );
			}

			IFormatter formatter = new SoapFormatter();
			// Reads only the header; the payload is left for the second Deserialize call on the
			// same stream.
			object contextObject = formatter.Deserialize( stream ); // serialized context

			DetailLevelSerializationContext context = contextObject as DetailLevelSerializationContext;

			// Null here means the first object was not a DetailLevelSerializationContext, so the
			// stream was not written by Serialize.
			if( context == null )
			{
				throw new ArgumentException( "Invalid stream for detail level deserialization" );
			}
		
			DetailLevel desiredDetailLevels = context.DetailLevel;

			DetailLevel contextLevel = desiredDetailLevels;

			if( expectedDetail == DetailLevel.DontCare )
			{
				contextLevel = desiredDetailLevels;
			}
			// 1. The expected detail level must be supported by the stream
			else if( (desiredDetailLevels & expectedDetail) != expectedDetail )
			{
				// Every bit of expectedDetail must be set in the stream's level: with stream bits
				// 0b011, expecting 0b010 gives 0b010 and passes, while expecting 0b110 gives 0b010
				// and throws.
				throw new ArgumentException( "Stream detail level insufficient for expectation" );
			}

			// The payload gets the stream's own level, not expectedDetail, so its readers ask for
			// exactly the fields its writers stored.
			formatter.Context = new StreamingContext( StreamingContextStates.All, new DetailLevelSerializationContext( contextLevel ) );
		
			return formatter.Deserialize( stream );
		}

		/// <summary>
		/// Sets save information for the detail levels that are required on a per item basis
		/// </summary>
		/// <param name="info"></param>
		public static void SetSerializationData( object objectToSerialize, SerializationInfo info, DetailLevel desiredDetailLevels )
		{
			// Without BindingFlags.Public or DeclaredOnly, GetFields skips public fields and
			// private fields declared in base classes.
			Type type = objectToSerialize.GetType();

			foreach( FieldInfo field in type.GetFields( BindingFlags.NonPublic | BindingFlags.Instance ) )
			{
				foreach( Attribute attribute in field.GetCustomAttributes( typeof( DetailLevelAttribute ), false ) )
				{
					DetailLevelAttribute detailLevelAttribute = attribute as DetailLevelAttribute;

					if( detailLevelAttribute != null )
					{
						// A field is stored when its attribute shares any bit with the requested
						// level: attribute 0b100 against level 0b110 gives 0b100, above zero, so
						// it is added under its field name.
						if( (int)(detailLevelAttribute.DetailLevel & desiredDetailLevels) > 0 )
						{
							info.AddValue( field.Name, field.GetValue( objectToSerialize ) );
						}
					}
				}
			}
		}


		/// <summary>
		/// Sets save information for the detail levels that are required on a per item basis
		/// </summary>
		/// <param name="info"></param>
		public static void GetSerializationData( object objectToDeserialize, SerializationInfo info, DetailLevel desiredDetailLevels )
		{
			Type type = objectToDeserialize.GetType();

			foreach( FieldInfo field in type.GetFields( BindingFlags.NonPublic | BindingFlags.Instance ) )
			{
				foreach( Attribute attribute in field.GetCustomAttributes( typeof( DetailLevelAttribute ), false ) )
				{
					DetailLevelAttribute detailLevelAttribute = attribute as DetailLevelAttribute;

					if( detailLevelAttribute != null )
					{
						if( (int)(detailLevelAttribute.DetailLevel & desiredDetailLevels) > 0 )
						{
							// SerializationInfo.GetValue throws when the name was not stored, so
							// reading with a level wider than the writer's fails here.
							field.SetValue( objectToDeserialize, info.GetValue( field.Name, field.FieldType ) );
						}
					}
				}
			}
		}

		/// <summary>
		/// Allows a deserializing class to know what to expect (somewhat trustworthy)
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public static DetailLevel GetDesiredDetailLevelFromContext( object context )
		{
			// Callers pass StreamingContext.Context; outside Serialize and Deserialize it is not a
			// DetailLevelSerializationContext, so this throws.
			DetailLevelSerializationContext detailContext = context as DetailLevelSerializationContext;

			if( detailContext == null )
			{
				throw new ArgumentException( "No Serialization Context Provided" );
			}

			return detailContext.DetailLevel;
		}
	}
}
