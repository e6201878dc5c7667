/*
 * Holds values in a concurrent dictionary keyed by the name of a typed BlackboardProperty, so each
 * property object supplies both the key and the value type. Set raises changing and changed events
 * on the blackboard and then on the property, around the write. GetWithDefault can add an entry
 * and UnSet removes one, and neither raises any event.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace WelmeVio.Collections
{
	public class Blackboard : INotifyPropertyChanged, INotifyPropertyChanging
	{
		/// <summary>
		/// Entries are keyed only by property name, so two property objects with the same name read
		/// and write one shared slot.
		/// </summary>
		private ConcurrentDictionary<String, Object> _dict = new ConcurrentDictionary<String, Object>();

		/// <summary>
		/// Retrieves the value of the property if it has ever been set.
		/// </summary>
		/// <returns>The value of the property or null if it has not been set</returns>
		public Nullable<T> Get<T>(BlackboardProperty<T> property) where T : struct
		{
			Object item;
			// The struct constraint makes null mean only that no entry exists, and the cast
			// unboxes the stored value.
			if (_dict.TryGetValue(property.Name, out item))
				return (T)item;
			return null;
		}

		/// <summary>
		/// Retrieves the value of the property if it has been set. If it's
		/// not set, this function will add the {property, defaultValue} entry
		/// to the Blackboard and return the defaultValue.
		/// </summary>
		/// <returns>The value of the property (or the property's default value, if unset)</returns>
		public T GetWithDefault<T>(BlackboardProperty<T> property)
		{
			// GetDefault is evaluated before the lookup, even when an entry already exists,
			// because a value rather than a factory is passed to GetOrAdd.
			return (T)this._dict.GetOrAdd(property.Name, property.GetDefault());
		}

		/// <summary>
		/// Sets the value of the property
		/// </summary>
		public void Set<T>(BlackboardProperty<T> property, T value)
		{
			// Changing handlers run before the write and still see the old value; changed handlers
			// run after it and see the new one.
			OnPropertyChanging(property.Name);
			property.OnPropertyChanging(property.Name);

			this._dict[property.Name] = value;

			OnPropertyChanged(property.Name);
			property.OnPropertyChanged(property.Name);
		}

		/// <summary>
		/// Tells whether there is an entry for this property
		/// </summary>
		public bool IsSet<T>(BlackboardProperty<T> property)
		{
			return this._dict.ContainsKey(property.Name);
		}

		/// <summary>
		/// Removes the property and its value from the Blackboard
		/// </summary>
		public void UnSet<T>(BlackboardProperty<T> property)
		{
			Object item;
			this._dict.TryRemove(property.Name, out item);
		}

		#region INotifyPropertyChanging, INotifyPropertyChanged Members

		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanging(String propertyName)
		{
			// With no subscribers the event is null, so it is raised only when a handler is
			// attached.
			if (PropertyChanging != null)
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}

		protected virtual void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion //INotifyPropertyChanging, INotifyPropertyChanged Members
	}
}
