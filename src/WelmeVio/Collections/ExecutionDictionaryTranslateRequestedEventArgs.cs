namespace WelmeVio.Collections
{
	using System;

	#region ExecutionDictionaryTranslateRequestedEventArgs
	/// <summary>
	/// Arguments for IExecutionDictionary.TranslateRequested event.
	/// </summary>
	[Serializable]
	public class ExecutionDictionaryTranslateRequestedEventArgs : EventArgs
	{
		/// <summary>
		/// String to translate.
		/// </summary>
		private string textToTranslate;

		/// <summary>
		/// Property to give anyone access to the string for translation.
		/// </summary>
		public string TextToTranslate
		{
			get
			{
				lock ( this.lockMe )
				{
					// After a handler sets TranslatedText, later readers get that result instead
					// of the original. Chained handlers therefore translate the previous handler's
					// output. Setting TranslatedText to null falls back to the original text.
					return ( this.translatedText == null ) ? this.textToTranslate : this.translatedText;
				}
			}
		}

		/// <summary>
		/// This will be a translation of textToTranslate, and will not be modified before
		/// returning from the IExecutionDictionary.TranslateRequested handler.
		/// </summary>
		private string translatedText;

		private object lockMe = new object();


		/// <summary>
		/// Property for translations to be stored.
		/// </summary>
		public string TranslatedText
		{
			get
			{
				lock ( this.lockMe )
				{
					return this.translatedText;
				}
			}
			set
			{
				lock ( this.lockMe )
				{
					this.translatedText = value;
				}
			}
		}

		/// <summary>
		/// Defaults to empty. The two-argument constructor can set it to null.
		/// </summary>
		public readonly string[] IgnoreKeys = new string[0];

		/// <summary>
		/// Default ctor, creates the translatedText, which is a copy of textToTranslate.
		/// </summary>
		/// <param name="textToTranslate"></param>
		public ExecutionDictionaryTranslateRequestedEventArgs( string textToTranslate )
		{
			this.textToTranslate = textToTranslate;
			this.TranslatedText = (textToTranslate == null) ? null : String.Copy(textToTranslate);
		}

		/// <summary>
		/// Create the response instance and pass a list of keys that the GetReplaceableVariables
		/// method should ignore (copied to IgnoreKeys).
		/// </summary>
		/// <param name="textToTranslate"></param>
		/// <param name="ignoreKeys"></param>
		public ExecutionDictionaryTranslateRequestedEventArgs( string textToTranslate, string[] ignoreKeys )
			: this( textToTranslate )
		{
			this.IgnoreKeys = ignoreKeys;
		}
	}
	#endregion
}
