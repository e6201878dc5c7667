/*
 * Holds two lists of exception types, inclusions and exclusions, which are built fluently from
 * New() and then checked against exception objects. Matching uses the object's exact runtime type,
 * so a derived exception does not match a listed base type. A type sits in at most one list,
 * because including it removes it from exclusions and excluding it removes it from inclusions. The
 * shared Empty instance ignores Include and Exclude, so both its lists stay empty and it includes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Text;

namespace WelmeVio.ErrorHandling
{
    public class ExceptionFilter
    {
        private static ExceptionFilter _emptyFilter = new ExceptionFilter();
        public static ExceptionFilter Empty
        {
            get { return _emptyFilter; }
        }


        #region Constructor

        private ExceptionFilter()
        {
        }

        public static ExceptionFilter New()
        {
            return new ExceptionFilter();
        }
        #endregion

        private List<Type> _inclusions = new List<Type>();
        private List<Type> _exclusions = new List<Type>();

        #region "Fluid" Inclusion / Exclusion
        public ExceptionFilter Include<E>()
        {
            // Empty is shared by every caller, so it returns itself unchanged rather than taking
            // on a type.
            if (this == _emptyFilter)
                return this;

            Type type = typeof(E);
            if (_exclusions.Contains(type))
                _exclusions.Remove(type);
            if (!_inclusions.Contains(type))
                _inclusions.Add(type);

            return this;
        }

        public ExceptionFilter Exclude<E>()
        {
            if (this == _emptyFilter)
                return this;

            Type type = typeof(E);
            if (_inclusions.Contains(type))
                _inclusions.Remove(type);
            if (!_exclusions.Contains(type))
                _exclusions.Add(type);

            return this;
        }
        #endregion

        #region Methods

        public bool IsExplicitlyIncluded(object e)
        {
            if (e == null)
                return false;

            Type type = e.GetType();
            return _inclusions.Contains(type);
        }

        public bool IsExcluded(object e)
        {
            if (e == null)
                return false;

            Type type = e.GetType();
            return _exclusions.Contains(type);
        }

        public bool IsIncluded(object e)
        {
            if (e == null)
                return false;

            // With no inclusions but some exclusions, everything not excluded counts as included;
            // with both lists empty, nothing does. Example: a filter built only with
            // Exclude<TimeoutException>() includes an ArgumentException but not a
            // TimeoutException.
            bool included = (_inclusions.Count == 0 && _exclusions.Count > 0) || (IsExplicitlyIncluded(e));
            return included && !IsExcluded(e);
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Type names are added with AppendLine, so each one is followed by a newline inside
            // the brackets.
            sb.Append(string.Format("{0}: Inclusions = [", GetType().Name));

            foreach (Type type in _inclusions)
            {
                sb.AppendLine(type.Name);
            }

            sb.Append("] Exclusions = [");

            foreach (Type type in _exclusions)
            {
                sb.AppendLine(type.Name);
            }

            sb.Append("]");
            return sb.ToString();
        }
        #endregion
    }
}
