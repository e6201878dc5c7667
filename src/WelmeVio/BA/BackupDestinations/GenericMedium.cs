/*
 * Provides the serializable base for backup destination media, storing an optional cache as a
 * persisted setting and exposing two events for the execution dictionary. The cache is attached
 * only through the internal SetCache, and HasCache reports whether one is set. RequestTranslate
 * and OnExecutionDictionaryChanged raise their events and hand back data carried in the event
 * arguments. GetReplaceableVariables yields an empty array unless a derived medium overrides it.
 */
using System;
using System.Collections;


using WelmeVio.Functional;
using WelmeVio.Logging;
using System.Security.Cryptography;
using WelmeVio.Settings;
using WelmeVio.Security;

namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// A generic medium. 
	/// </summary>
	[Serializable()]
	[ClassSetting(ClassSectionType.Medium)]
	public abstract class GenericMedium : SettingsBase
		, WelmeVio.Collections.IExecutionDictionaryProvider
		, WelmeVio.Collections.IExecutionDictionaryConsumer
	{
		/// <summary>
		/// Marked NonSetting so it is not persisted with the other settings; it is false unless a
		/// derived class passes true to the protected constructor.
		/// </summary>
		[NonSetting]
		protected bool isExecutionDictionaryInstance = false;


		/// <summary>
		/// Persisted as a setting together with the medium; null means no cache, which is what
		/// HasCache checks.
		/// </summary>
		[Setting()]
		private BackupCache cache = null;
		public bool HasCache { get { return this.cache != null; } }
		public BackupCache Cache { get { return this.cache; } }

		public WelmeVio.Traverser.DiskUsage.Result DestinationUsage { get; set; }


		#region constructors
		public GenericMedium() : base()
		{
		}
		protected GenericMedium(bool isExecutionDictionaryInstance) : base()
		{
			this.isExecutionDictionaryInstance = isExecutionDictionaryInstance;
		}
		#endregion

		#region deserialisation info
		/// <summary>
		/// Only forwards the serialization data to the base; this class restores nothing itself
		/// here.
		/// </summary>
		public GenericMedium (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
		}		

		/// <summary>
		/// Internal, so only code in the same assembly can attach a cache; passing null clears it
		/// and makes HasCache false.
		/// </summary>
		internal void SetCache(BackupCache cache)
		{
			this.cache = cache;
		}
		#endregion

		#region properties
		public abstract bool IsPortable { get; }
		#endregion properties

		#region integration



		#region IExecutionDictionaryConsumer Members

		/// <summary>
		/// The field target applies NonSerialized to the event's backing field, so subscribed
		/// handlers are not serialized with the medium.
		/// </summary>
		[field: NonSerialized()]
		public event WelmeVio.Collections.ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;
		/// <summary>
		/// Raises the TranslateRequested to allow a 'harmless' class to access the translation service
		/// </summary>
		/// <param name="textToTranslate">Text to translate</param>
		/// <param name="ignoreKeys">optional list of keys to ignore when translating</param>
		/// <returns>translated text</returns>
		protected string RequestTranslate(string textToTranslate, string[] ignoreKeys)
		{
			WelmeVio.Collections.ExecutionDictionaryTranslateRequestedEventArgs e = new WelmeVio.Collections.ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
			// The returned text is whatever the handlers leave in TranslatedText on these
			// arguments.
			IDesign.Helpers.EventsHelper.UnsafeFire(TranslateRequested, this, e);
			return e.TranslatedText;
		}

		#endregion

		#region IExecutionDictionaryProvider Members

		[field: NonSerialized()]
		public event WelmeVio.Collections.ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;
		/// <summary>
		/// Returns the same entry it received, so a caller can raise the event and keep using the
		/// entry in one expression.
		/// </summary>
		protected WelmeVio.Collections.ReplaceableVariable OnExecutionDictionaryChanged (WelmeVio.Collections.ReplaceableVariable dictionaryEntry)
		{
			WelmeVio.Collections.ExecutionDictionaryChangedEventArgs e = new WelmeVio.Collections.ExecutionDictionaryChangedEventArgs(dictionaryEntry);
			IDesign.Helpers.EventsHelper.UnsafeFire(ExecutionDictionaryChanged, this, e);
			return dictionaryEntry;
		}
		public virtual WelmeVio.Collections.ReplaceableVariable[] GetReplaceableVariables()
		{
			// ToArray with the element type gives a typed zero-length array, so callers get an
			// empty array rather than null.
			ArrayList replaceableVariables = new ArrayList();		// No replaceable variabled come from here, they must come from the derivatives
			return (WelmeVio.Collections.ReplaceableVariable[])replaceableVariables.ToArray(typeof(WelmeVio.Collections.ReplaceableVariable));
		}
		#endregion

		#endregion
	}

}
