/*
 * Tags a class with one string giving its activity detail display type; subclasses inherit the
 * tag, and a class may carry it only once.
 */
using System;

namespace WelmeVio.Activities
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ActivityDetailDisplayAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor and stored unchecked, so a null or empty string is kept as
        /// given.
        /// </summary>
        public readonly string ActivityDetailDisplayType;

        public ActivityDetailDisplayAttribute(string activityDetailDisplayType)
        {
            this.ActivityDetailDisplayType = activityDetailDisplayType;
        }
    }

}
