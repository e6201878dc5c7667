/*
 * Copies an XML document from an XmlReader into a UTF-16 string node by node, passing text and
 * attribute values through the character table so that listed characters come out as entity
 * references. The copy goes to a memory stream first. The DOCTYPE, when requested, can only be
 * built once the whole input has been read, so the buffered bytes are then copied behind it into a
 * second stream. The string and char overloads do the per-character work that both stages rely on.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// Rewrites characters found in entityMap as entity references and records each named entity used, so
	/// that an optional DOCTYPE can declare them. The record belongs to the instance, grows across
	/// calls and is never cleared.
	/// </summary>
	[Serializable]
	public class EntityMapper
	{
		/// <summary>
		/// Keys are entity names without '&amp;' and ';', and values are the numeric reference for
		/// the same character; kept per instance, unlike the shared entityMap.
		/// </summary>
		private Hashtable usedEntities = null;
		/// <summary>
		/// Returns a copy, so callers can read the record but cannot add to it or clear it.
		/// </summary>
		public Hashtable UsedEntities
		{ get { return new Hashtable(usedEntities); } }

		public EntityMapper()
		{
			usedEntities = new Hashtable();
		}


		#region Static stuff
		/// <summary>
		/// Shared by every instance and filled once by the static constructor; keys are chars, and
		/// values are either a named reference or a numeric one. Being static, it is not part of
		/// the serialized state.
		/// </summary>
		static Hashtable entityMap = null;
		#endregion

		/// <summary>
		/// maps a reader to another string, with html encode all characters that are not in ascii
		/// </summary>
		/// <param name="includeMappedDoctypeEntities">if true, DOCTYPE definitons for the entities that 
		/// are used are appended to the stream</param>
		public string MapToISOEntities(XmlReader reader, bool includeMappedDoctypeEntities)
		{
			// The whole output is buffered here because the DOCTYPE, which must come before it,
			// depends on entities found while reading.
			MemoryStream memory = new MemoryStream();
			// The reader is disposed when the method ends, so the caller must not use it
			// afterwards.
			using (reader)
			{
				using (XmlTextWriter writer = new XmlTextWriter(memory, Encoding.Unicode))
				{
					while (reader.Read())
					{
						// IsStartElement first moves the reader to content, skipping the XML
						// declaration, comments, processing instructions and whitespace, so none
						// of these reach the output. Text and CDATA carry a value; an end tag does
						// not, and it closes the current element.
						if (!reader.IsStartElement())
						{
							if (reader.HasValue)
							{
								// WriteRaw keeps the mapped "&name;" text as it is instead of
								// escaping the '&'; the text's own '&', '<' and '>' (the reader
								// gives them unescaped) are escaped first.
								writer.WriteRaw(MapToISOEntities(reader.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")));
							}
							else
							{
								writer.WriteEndElement();
							}
						}
						else
						{
							// The element keeps the reader's prefix and namespace, so qualified
							// names survive the copy.
							writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);

							if (reader.HasAttributes)
							{
								// Attributes are copied one by one; MoveToElement then puts the
								// reader back on the element, so IsEmptyElement below is read from
								// the element and not from the last attribute.
								reader.MoveToFirstAttribute();
								do
								{
									// As for text, WriteRaw keeps the mapped "&name;"; the value's own '&',
									// '<', '>' and '"' are escaped first.
									writer.WriteStartAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI);
									writer.WriteRaw(MapToISOEntities(reader.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")));
									writer.WriteEndAttribute();
								} while (reader.MoveToNextAttribute());
								reader.MoveToElement();
							}

							if (reader.HasValue)
							{
								writer.WriteValue(MapToISOEntities(reader.Value));
							}

							// An empty element such as <a/> has no end-tag node to follow, so it
							// is closed here at once.
							if (reader.IsEmptyElement)
							{
								writer.WriteEndElement();
							}
						}
					}
					// Flushed so that memory holds every byte before it is read back.
					writer.Flush();

					MemoryStream endStream = memory;

					if (includeMappedDoctypeEntities)
					{
						// Rewinds to read memory from its first byte; after the two-byte marker is
						// copied, the loop below continues from byte 2.
						memory.Seek(0, SeekOrigin.Begin);

						endStream = new MemoryStream();
						byte[] buffer = new byte[256];

						// first copy the existing utf-16 marker
						memory.Read(buffer, 0, 2);
						endStream.Write(buffer, 0, 2);

						// then write the doctype stuff
						StreamWriter sw = new StreamWriter(endStream, Encoding.Unicode);
						// endStream is already past position 0, so the StreamWriter adds no
						// byte-order mark of its own. The input's own declaration never reached
						// memory, since IsStartElement skipped it, so this is the only declaration
						// in the result.
						sw.WriteLine("<?xml version=\"1.0\" encoding=\"Unicode\"?>");
						sw.WriteLine("<!DOCTYPE documentElement [");
						foreach (string entityName in usedEntities.Keys)
						{
							// Each recorded name is declared as its numeric reference, so a parser
							// can resolve names that XML does not predefine. Names from earlier
							// calls on this instance are included too, in Hashtable order rather
							// than order of use.
							sw.WriteLine(String.Format("<!ENTITY {0} \"{1}\">", entityName, usedEntities[entityName]));
						}
						sw.WriteLine("]>");
						sw.Flush();

						// then write the rest of the data
						while (true)
						{
							// Copies the rest of the document in 256-byte chunks until Read
							// returns 0 at the end of memory.
							int nrRead = memory.Read(buffer, 0, 256);
							if (nrRead == 0) break;
							endStream.Write(buffer, 0, nrRead);
						}
						endStream.Flush();

					}
					endStream.Seek(0, SeekOrigin.Begin);
					// StreamReader detects the UTF-16 byte-order mark, so the text is decoded as
					// UTF-16 and the mark does not appear in the string.
					StreamReader memoryReader = new StreamReader(endStream);
					string totalString = memoryReader.ReadToEnd();
					Console.WriteLine("*-*-*" + totalString);
					return totalString;
				}
			}
		}
		/// <summary>
		/// maps a string to another string, with html encode all characters that are not in ascii
		/// </summary>
		public string MapToISOEntities(string from)
		{
			StringBuilder retVal = new StringBuilder();
			// Each character is looked up on its own, so a character absent from entityMap, ASCII
			// or not, is copied unchanged; a null string throws.
			foreach (char c in from.ToCharArray())
			{
				retVal.Append(MapToISOEntities(c));
			}
			return retVal.ToString();
		}



		public string MapToISOEntities(char c)
		{
			// Hashtable returns null for a missing key, which sends the character back as it is.
			string retVal = ((string)entityMap[c]);
			if (retVal == null)
			{
				return c.ToString();
			}
			if (retVal != null)
			{
				// Strips the '&' and ';'. For character 233, "&eacute;" gives key "eacute" with
				// value "&#233;". Numeric entries such as "&#349;" need no declaration and are not
				// recorded. ContainsKey keeps Hashtable.Add from throwing on a repeat.
				string entityName = retVal.Substring(1, retVal.Length - 2);
				// Built from the char code, so the recorded value is numeric even when the table
				// holds a name.
				string canonicalEntityName = "&#" + ((int)c).ToString() + ";";
				if (!entityName.StartsWith("#") && !usedEntities.ContainsKey(entityName))
				{
					usedEntities.Add(entityName, canonicalEntityName);
				}
			}
			return retVal;
		}

		static EntityMapper()
		{
			// Hashtable.Add throws on a repeated key, so listing a character twice here makes the
			// type fail to initialize on first use.
			entityMap = new Hashtable();
			entityMap.Add('↓', "&#8595;");
			entityMap.Add('†', "&#8224;");
 			entityMap.Add((char)225, "&aacute;");
 			entityMap.Add((char)193, "&Aacute;");
 			entityMap.Add((char)226, "&acirc;");
 			entityMap.Add((char)194, "&Acirc;");
 			entityMap.Add((char)230, "&aelig;");
 			entityMap.Add((char)198, "&AElig;");
 			entityMap.Add((char)224, "&agrave;");
 			entityMap.Add((char)192, "&Agrave;");
 			entityMap.Add((char)229, "&aring;");
 			entityMap.Add((char)197, "&Aring;");
 			entityMap.Add((char)227, "&atilde;");
 			entityMap.Add((char)195, "&Atilde;");
 			entityMap.Add((char)228, "&auml;");
 			entityMap.Add((char)196, "&Auml;");
 			entityMap.Add((char)231, "&ccedil;");
 			entityMap.Add((char)199, "&Ccedil;");
 			entityMap.Add((char)233, "&eacute;");
 			entityMap.Add((char)201, "&Eacute;");
 			entityMap.Add((char)234, "&ecirc;");
 			entityMap.Add((char)202, "&Ecirc;");
 			entityMap.Add((char)232, "&egrave;");
 			entityMap.Add((char)200, "&Egrave;");
 			entityMap.Add((char)240, "&eth;");
 			entityMap.Add((char)208, "&ETH;");
 			entityMap.Add((char)235, "&euml;");
 			entityMap.Add((char)203, "&Euml;");
 			entityMap.Add((char)237, "&iacute;");
 			entityMap.Add((char)205, "&Iacute;");
 			entityMap.Add((char)238, "&icirc;");
 			entityMap.Add((char)206, "&Icirc;");
 			entityMap.Add((char)236, "&igrave;");
 			entityMap.Add((char)204, "&Igrave;");
 			entityMap.Add((char)239, "&iuml;");
 			entityMap.Add((char)207, "&Iuml;");
 			entityMap.Add((char)241, "&ntilde;");
 			entityMap.Add((char)209, "&Ntilde;");
 			entityMap.Add((char)243, "&oacute;");
 			entityMap.Add((char)211, "&Oacute;");
 			entityMap.Add((char)244, "&ocirc;");
 			entityMap.Add((char)212, "&Ocirc;");
 			entityMap.Add((char)242, "&ograve;");
 			entityMap.Add((char)210, "&Ograve;");
 			entityMap.Add((char)248, "&oslash;");
 			entityMap.Add((char)216, "&Oslash;");
 			entityMap.Add((char)245, "&otilde;");
 			entityMap.Add((char)213, "&Otilde;");
 			entityMap.Add((char)246, "&ouml;");
 			entityMap.Add((char)214, "&Ouml;");
 			entityMap.Add((char)223, "&szlig;");
 			entityMap.Add((char)254, "&thorn;");
 			entityMap.Add((char)222, "&THORN;");
 			entityMap.Add((char)250, "&uacute;");
 			entityMap.Add((char)218, "&Uacute;");
 			entityMap.Add((char)251, "&ucirc;");
 			entityMap.Add((char)219, "&Ucirc;");
 			entityMap.Add((char)249, "&ugrave;");
 			entityMap.Add((char)217, "&Ugrave;");
 			entityMap.Add((char)252, "&uuml;");
 			entityMap.Add((char)220, "&Uuml;");
 			entityMap.Add((char)253, "&yacute;");
 			entityMap.Add((char)221, "&Yacute;");
 			entityMap.Add((char)255, "&yuml;");
 			entityMap.Add((char)349, "&#349;");
 			entityMap.Add((char)306, "&#306;");
 			entityMap.Add((char)373, "&#373;");
 			entityMap.Add((char)330, "&#330;");
 			entityMap.Add((char)287, "&#287;");
 			entityMap.Add((char)354, "&#354;");
 			entityMap.Add((char)311, "&#311;");
 			entityMap.Add((char)378, "&#378;");
 			entityMap.Add((char)292, "&#292;");
 			entityMap.Add((char)359, "&#359;");
 			entityMap.Add((char)316, "&#316;");
 			entityMap.Add((char)273, "&#273;");
 			entityMap.Add((char)340, "&#340;");
 			entityMap.Add((char)297, "&#297;");
 			entityMap.Add((char)364, "&#364;");
 			entityMap.Add((char)321, "&#321;");
 			entityMap.Add((char)278, "&#278;");
 			entityMap.Add((char)345, "&#345;");
 			entityMap.Add((char)302, "&#302;");
 			entityMap.Add((char)369, "&#369;");
 			entityMap.Add((char)326, "&#326;");
 			entityMap.Add((char)283, "&#283;");
 			entityMap.Add((char)350, "&#350;");
 			entityMap.Add((char)307, "&#307;");
 			entityMap.Add((char)374, "&#374;");
 			entityMap.Add((char)331, "&#331;");
 			entityMap.Add((char)288, "&#288;");
 			entityMap.Add((char)355, "&#355;");
 			entityMap.Add((char)312, "&#312;");
 			entityMap.Add((char)379, "&#379;");
 			entityMap.Add((char)336, "&#336;");
 			entityMap.Add((char)293, "&#293;");
 			entityMap.Add((char)360, "&#360;");
 			entityMap.Add((char)317, "&#317;");
 			entityMap.Add((char)274, "&#274;");
 			entityMap.Add((char)341, "&#341;");
 			entityMap.Add((char)298, "&#298;");
 			entityMap.Add((char)365, "&#365;");
 			entityMap.Add((char)322, "&#322;");
 			entityMap.Add((char)279, "&#279;");
 			entityMap.Add((char)346, "&#346;");
 			entityMap.Add((char)303, "&#303;");
 			entityMap.Add((char)370, "&#370;");
 			entityMap.Add((char)327, "&#327;");
 			entityMap.Add((char)284, "&#284;");
 			entityMap.Add((char)351, "&#351;");
 			entityMap.Add((char)308, "&#308;");
 			entityMap.Add((char)375, "&#375;");
 			entityMap.Add((char)332, "&#332;");
 			entityMap.Add((char)289, "&#289;");
 			entityMap.Add((char)356, "&#356;");
 			entityMap.Add((char)313, "&#313;");
 			entityMap.Add((char)380, "&#380;");
 			entityMap.Add((char)337, "&#337;");
 			entityMap.Add((char)294, "&#294;");
 			entityMap.Add((char)361, "&#361;");
 			entityMap.Add((char)318, "&#318;");
 			entityMap.Add((char)275, "&#275;");
 			entityMap.Add((char)342, "&#342;");
 			entityMap.Add((char)299, "&#299;");
 			entityMap.Add((char)366, "&#366;");
 			entityMap.Add((char)323, "&#323;");
 			entityMap.Add((char)280, "&#280;");
 			entityMap.Add((char)347, "&#347;");
 			entityMap.Add((char)304, "&#304;");
 			entityMap.Add((char)371, "&#371;");
 			entityMap.Add((char)328, "&#328;");
 			entityMap.Add((char)285, "&#285;");
 			entityMap.Add((char)352, "&#352;");
 			entityMap.Add((char)309, "&#309;");
 			entityMap.Add((char)376, "&#376;");
 			entityMap.Add((char)333, "&#333;");
 			entityMap.Add((char)290, "&#290;");
 			entityMap.Add((char)357, "&#357;");
 			entityMap.Add((char)314, "&#314;");
 			entityMap.Add((char)381, "&#381;");
 			entityMap.Add((char)338, "&#338;");
 			entityMap.Add((char)295, "&#295;");
 			entityMap.Add((char)362, "&#362;");
 			entityMap.Add((char)319, "&#319;");
 			entityMap.Add((char)343, "&#343;");
 			entityMap.Add((char)367, "&#367;");
 			entityMap.Add((char)324, "&#324;");
 			entityMap.Add((char)281, "&#281;");
 			entityMap.Add((char)348, "&#348;");
 			entityMap.Add((char)305, "&#305;");
 			entityMap.Add((char)501, "&#501;");
 			entityMap.Add((char)372, "&#372;");
 			entityMap.Add((char)329, "&#329;");
 			entityMap.Add((char)286, "&#286;");
 			entityMap.Add((char)353, "&#353;");
 			entityMap.Add((char)310, "&#310;");
 			entityMap.Add((char)377, "&#377;");
 			entityMap.Add((char)358, "&#358;");
 			entityMap.Add((char)315, "&#315;");
 			entityMap.Add((char)272, "&#272;");
 			entityMap.Add((char)382, "&#382;");
 			entityMap.Add((char)339, "&#339;");
 			entityMap.Add((char)296, "&#296;");
 			entityMap.Add((char)363, "&#363;");
 			entityMap.Add((char)320, "&#320;");
 			entityMap.Add((char)344, "&#344;");
 			entityMap.Add((char)368, "&#368;");
 			entityMap.Add((char)325, "&#325;");
 			entityMap.Add((char)282, "&#282;");
			entityMap.Add((char)160, "&nbsp;");
		}
		public static void ShowNumericEquivalentForEntityMap()
		{
			foreach (DictionaryEntry entry in entityMap)
			{
			}
		}
	}
}
