/*
 * An abstract base for one restore unit. It holds text describing the source and the target, plus
 * a status and message that only derived classes may set. Its identity rests entirely on the
 * abstract Key, so Equals, GetHashCode and the == and != operators all compare Key alone.
 */
#region

using System;
using WelmeVio.Restore.RestoreDestination;

#endregion

namespace WelmeVio.Restore
{
    [Serializable]
    public abstract class RestoreTask
    {
        #region Instance variables
        protected string restoreFromDesc;
        protected string restoreToDesc;
        private string statusMessage = String.Empty;
        private RestoreTaskStatusType status;
        #endregion
        #region Properties
        public abstract string Key { get; }
        public virtual string RestoreFromDescription { get { return restoreFromDesc; } }
        public virtual string RestoreToDescription { get { return restoreToDesc; } }
        public RestoreTaskStatusType Status { get { return status; } protected set { status = value; } }
        public String StatusMessage { get { return statusMessage; } protected set { statusMessage = value; } }
        /// <summary>
        /// Readable from outside only through RestoreDestination; nothing in this class assigns it,
        /// so a derived class must.
        /// </summary>
        protected IRestoreDestination restoreDestination;
        public IRestoreDestination RestoreDestination
        {
            get { return restoreDestination; }
        }
        #endregion
        #region Constructors
        protected RestoreTask()
        {

        }

        protected RestoreTask(string restoreFromDesc, string restoreToDesc)
        {
            this.restoreFromDesc = restoreFromDesc;
            this.restoreToDesc = restoreToDesc;
        }
        #endregion
        #region Equality / Comparison support
        /// <summary>
        /// A virtual hook with an empty body. Derived tasks may override it to adjust the given
        /// Restorer; the base does nothing.
        /// </summary>
        public virtual void UpdateRestorer(Restorer restorer)
        {
            
        }

        public override string ToString()
        {
            // With Key "A", source "C:\x" and target "D:\y" this yields "A: C:\x -> D:\y".
            return String.Format("{0}: {1} -> {2}", Key, this.RestoreFromDescription, this.RestoreToDescription);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // This passes when obj's runtime type is this object's type or derives from it. So a
            // base-typed task can equal a derived one, but not the other way round.
            if (!(this.GetType().IsInstanceOfType(obj)))
            {
                return false;
            }
            return this.Key.Equals(((RestoreTask)obj).Key);

        }

        /// <summary>
        /// The hash is built from Key, the same value that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public static bool operator ==(RestoreTask t1, RestoreTask t2)
        {
            // Two nulls compare equal. If the left side is null and the right is not, the result
            // is false; otherwise the result comes from the left operand's Equals.
            return (Object.Equals(null, t1) && Object.Equals(null, t2)) || (t1 != null && t1.Equals(t2));
        }

        public static bool operator !=(RestoreTask t1, RestoreTask t2)
        {
            // The exact negation of ==, going through the left operand's Equals.
            return !((Object.Equals(null, t1) && Object.Equals(null, t2)) || (!Object.Equals(null, t1) && t1.Equals(t2)));
        }
        #endregion

    }
}
