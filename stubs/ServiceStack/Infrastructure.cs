// Stands in for ServiceStack v3's cache client, logging facade and Funq container (no package
// registry serves v3 here), as the web service parts (050, 052) use them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ServiceStack.CacheAccess
{
	public interface ICacheClient
	{
		T Get<T>(string key);
		bool Set<T>(string key, T value);
		bool Set<T>(string key, T value, TimeSpan expiresIn);
		bool Remove(string key);
		void RemoveAll(IEnumerable<string> keys);
		void FlushAll();
	}
}

namespace ServiceStack.CacheAccess.Providers
{
	/// <summary>A cache in process memory; entries past their expiry read as absent.</summary>
	public class MemoryCacheClient : ICacheClient
	{
		readonly ConcurrentDictionary<string, Tuple<object, DateTime>> entries = new ConcurrentDictionary<string, Tuple<object, DateTime>>();

		public T Get<T>(string key)
		{
			Tuple<object, DateTime> entry;
			if (key == null || !entries.TryGetValue(key, out entry)) return default(T);
			if (entry.Item2 <= DateTime.UtcNow)
			{
				entries.TryRemove(key, out entry);
				return default(T);
			}
			return entry.Item1 is T ? (T)entry.Item1 : default(T);
		}

		public bool Set<T>(string key, T value)
		{
			return Set(key, value, DateTime.MaxValue);
		}

		public bool Set<T>(string key, T value, TimeSpan expiresIn)
		{
			return Set(key, value, DateTime.UtcNow + expiresIn);
		}

		bool Set<T>(string key, T value, DateTime expiresAt)
		{
			entries[key] = Tuple.Create((object)value, expiresAt);
			return true;
		}

		public bool Remove(string key)
		{
			Tuple<object, DateTime> entry;
			return key != null && entries.TryRemove(key, out entry);
		}

		public void RemoveAll(IEnumerable<string> keys)
		{
			foreach (var key in keys) Remove(key);
		}

		public void FlushAll()
		{
			entries.Clear();
		}
	}
}

namespace ServiceStack.Logging
{
	public interface ILog
	{
		bool IsDebugEnabled { get; }
		void Debug(object message);
		void Debug(object message, Exception exception);
		void DebugFormat(string format, params object[] args);
		void Error(object message);
		void Error(object message, Exception exception);
		void ErrorFormat(string format, params object[] args);
		void Fatal(object message);
		void Fatal(object message, Exception exception);
		void FatalFormat(string format, params object[] args);
		void Info(object message);
		void Info(object message, Exception exception);
		void InfoFormat(string format, params object[] args);
		void Warn(object message);
		void Warn(object message, Exception exception);
		void WarnFormat(string format, params object[] args);
	}

	public interface ILogFactory
	{
		ILog GetLogger(Type type);
		ILog GetLogger(string typeName);
	}

	/// <summary>Hands out loggers from the factory set (the application sets its own).</summary>
	public static class LogManager
	{
		public static ILogFactory LogFactory { get; set; }

		public static ILog GetLogger(Type type)
		{
			return LogFactory == null ? null : LogFactory.GetLogger(type);
		}

		public static ILog GetLogger(string typeName)
		{
			return LogFactory == null ? null : LogFactory.GetLogger(typeName);
		}
	}
}

namespace Funq
{
	/// <summary>The dependency container: instances registered by the type they are asked for by.</summary>
	public class Container
	{
		readonly ConcurrentDictionary<Type, object> registrations = new ConcurrentDictionary<Type, object>();

		public void Register<T>(T instance)
		{
			registrations[typeof(T)] = instance;
		}

		public T TryResolve<T>()
		{
			object instance;
			return registrations.TryGetValue(typeof(T), out instance) ? (T)instance : default(T);
		}

		public T Resolve<T>()
		{
			object instance;
			if (!registrations.TryGetValue(typeof(T), out instance))
			{
				throw new InvalidOperationException("Required dependency of type " + typeof(T).FullName + " could not be resolved");
			}
			return (T)instance;
		}
	}
}
