/*
 * Base for objects that control their own binary serialization through ISerializable. Both
 * directions read the desired DetailLevel from StreamingContext.Context and pass the work to
 * DetailLevelSerialization with that level. Subclasses must implement OnDeserialization, which the
 * formatter calls once the whole object graph has been rebuilt.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace WelmeVio.Serialization
{
    [Serializable]
    public abstract class DetailLevelSerializableObject : ISerializable, IDeserializationCallback
    {
        public DetailLevelSerializableObject() {}

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            DetailLevel level = DetailLevelSerialization.GetDesiredDetailLevelFromContext(context.Context);
            DetailLevelSerialization.SetSerializationData(this, info, level);
        }

        /// <summary>
        /// This is the deserialization constructor that formatters look for on ISerializable types.
        /// Subclasses need their own (info, context) constructor that chains to this one.
        /// </summary>
        protected DetailLevelSerializableObject(SerializationInfo info, StreamingContext context)
        {
            DetailLevel level = DetailLevelSerialization.GetDesiredDetailLevelFromContext(context.Context);
            DetailLevelSerialization.GetSerializationData(this, info, level);
        }

        public abstract void OnDeserialization(object sender);
    }
}
