using System;
using System.ComponentModel;

namespace WelmeVio.Collections
{
	/// <summary>
	/// A property that can be kept on a Blackboard. Each property is its own key: a name made for
	/// it when it is created. Its default is the type's default value; it has its own change
	/// events, raised when the blackboard sets it.
	/// </summary>
	public class BlackboardProperty<T> : INotifyPropertyChanged, INotifyPropertyChanging
	{
		private readonly String _name = typeof(T).Name + "_" + Guid.NewGuid().ToString("N");
		public String Name
		{
			get { return _name; }
		}

		public T GetDefault()
		{
			return default(T);
		}

		public event PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		internal void OnPropertyChanging(String propertyName)
		{
			if (PropertyChanging != null)
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
		}

		internal void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
