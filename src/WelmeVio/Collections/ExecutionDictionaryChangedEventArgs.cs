namespace WelmeVio.Collections
{
	using System;

	#region ExecutionDictionaryChangedEventArgs
	[Serializable]
	public class ExecutionDictionaryChangedEventArgs : EventArgs
	{
		public readonly ReplaceableVariable DictionaryEntry;
		public ExecutionDictionaryChangedEventArgs( ReplaceableVariable dictionaryEntry )
		{
			// A null entry leaves DictionaryEntry null.
			if (dictionaryEntry == null)
			{
				return;
			}

			this.DictionaryEntry = new ReplaceableVariable(
				(dictionaryEntry.Variable==null)   ? null : String.Copy(dictionaryEntry.Variable),
				(dictionaryEntry.Description==null)? null : String.Copy(dictionaryEntry.Description),
				(dictionaryEntry.Value==null)      ? null : String.Copy(dictionaryEntry.Value)
				);
		}

		public ExecutionDictionaryChangedEventArgs(string name, string value)
		{
			// Entries built from a name and value always have a null description.
			this.DictionaryEntry = new ReplaceableVariable(
				(name == null)? null : String.Copy(name),
				null,
				(value == null)? null : String.Copy(value)
				);
		}
	}
	#endregion
}
