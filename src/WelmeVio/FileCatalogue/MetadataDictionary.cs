/*
 * A dictionary from catalogue IDs to metadata; Clone builds a new dictionary and adds each key and
 * value of this one.
 */
namespace WelmeVio.FileCatalogue
{
	using System.Collections.Generic;
	public class MetadataDictionary : Dictionary<CatalogueID, CatalogueMetadata>
	{
		public MetadataDictionary Clone()
		{
			var clonedDict = new MetadataDictionary();

			foreach ( var keyValuePair in this )
			{
				clonedDict.Add( keyValuePair.Key, keyValuePair.Value );
			}

			return clonedDict;
		}
	}

}
