using WelmeVio.Ralledex.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WelmeVio.Ralledex
{
    /// <summary>
    /// Helpers that map enums to and from the service's wire strings, read values from reflected
    /// members and parsed key=value pairs, and turn a physical drive path into a disk number.
    /// </summary>
    public static class RalledexHelper
    {
		/// <summary>
		/// Name of the marker file associated with a Ralledex file system.
		/// </summary>
		public static readonly string RalledexFSMarkerFile = "RALLEDEX_HIDDEN_FILES";
        public static string ToString(this FsAttributes attributes)
        {
            string toStringValue = string.Empty;

            StringBuilder strToBuild = new StringBuilder();

            strToBuild.AppendFormat("{0}={1}", RalledexAttributeNames.Password, attributes.Password ?? string.Empty);

            return toStringValue;
        }


        /// <summary>
        /// Gets Ralledex string representation for given enumValue
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string RalledexEnumToString(Enum enumValue)
        {
            // Returns the member's Description text when it has one, otherwise the member name.
            // For example, Compression.Zlib gives "zlib" and AccessMode.Default gives "". A null
            // input gives an empty string.
            string returnString = string.Empty;

            if (enumValue == null)
            {
                return string.Empty;
            }

            Type enumType = enumValue.GetType();
            System.Diagnostics.Debug.Assert(enumType.IsEnum);


            // The value is matched by name, so a value with no defined member gives an empty
            // string. Such a value's ToString is a number, which equals no member name.
            foreach (string enumName in Enum.GetNames(enumType))
            {
                if (enumName.Equals(enumValue.ToString(), StringComparison.InvariantCulture))
                {
                    returnString = enumName;

                    object[] customAttrs = enumType.GetField(enumName).GetCustomAttributes(typeof(DescriptionAttribute), true);
                    // Only the first Description on the member is used.
                    foreach (DescriptionAttribute attribute in customAttrs)
                    {
                        returnString = attribute.Description;
                        break;
                    }

                    break;
                }

            }

            return returnString;

        }


        /// <summary>
        /// Enum.TryParse runs first and accepts member names and numeric strings, both
        /// case-sensitive. Only when that fails are Description texts compared, also
        /// case-sensitively. For example, "zlib" fails as a name because the member is "Zlib", but
        /// it matches Compression's description. A numeric string such as "7" parses even when no
        /// member has that value.
        /// </summary>
        public static bool RalledexStringToEnum<TEnum>(this string stringValue, out TEnum enumValue)
            where TEnum : struct
        {
            bool convOk = false;
            enumValue = default(TEnum);

            convOk = Enum.TryParse(stringValue, out enumValue);
            if (!convOk)
            {

                //look at descriptions
                Type enumType = typeof(TEnum);


                foreach (string enumName in Enum.GetNames(enumType))
                {
                    foreach (DescriptionAttribute attribute in enumType.GetField(enumName).GetCustomAttributes(typeof(DescriptionAttribute), true))
                    {
                        if (stringValue.Equals(attribute.Description, StringComparison.InvariantCulture))
                        {
                            // Parsing the matched member's name is what turns the description hit
                            // into a TEnum value.
                            convOk = Enum.TryParse(enumName, out enumValue);
                            break;
                        }
                    }


                    // Stops at the first member whose description matches, so a duplicated
                    // description resolves to the earlier member.
                    if (convOk)
                    {
                        break;
                    }

                }
            }
            return convOk;
        }


        /// <summary>
        /// Methods outputs the value of a member (property,field) in object obj.  
        /// </summary>
        /// <param name="obj">Object to get value from</param>
        /// <param name="member">The member</param>
        /// <param name="memberValue">Returned value</param>
        public static void GetMemberValue(object obj, MemberInfo member, out object memberValue)
        {
            // Only properties and fields are read. Any other member kind, and an indexed property,
            // leave the output null.
            memberValue = null;

            if (member.MemberType != MemberTypes.Property && member.MemberType != MemberTypes.Field)
            {
                return;
            }

            Type memberType = null;
            PropertyInfo prop = member as PropertyInfo;
            if (prop != null)
            {
                memberType = prop.PropertyType;
            }

            FieldInfo field = member as FieldInfo;
            if (field != null)
            {
                memberType = field.FieldType;
            }

            if (memberType != null)
            {

                // Indexed properties are skipped because GetValue without index arguments would
                // throw for them.
                if (prop != null && prop.GetIndexParameters().Length == 0)
                {
                    memberValue = prop.GetValue(obj, null);
                }

                if (field != null)
                {
                    memberValue = field.GetValue(obj);
                }

            }
        }


        /// <summary>
        /// Methods outputs the value of a member (property,field) in object obj.  
        /// </summary>
        /// <param name="obj">Object to get value from</param>
        /// <param name="member">The member</param>     
        public static string GetMemberValue(object obj, MemberInfo member)
        {
            // Enum values are formatted as their wire string through RalledexEnumToString. Other
            // values use ToString, and a null value gives an empty string.
            string stringValue = string.Empty;

            object memberValue;

            GetMemberValue(obj, member, out memberValue);

            if (memberValue != null)
            {
                if (memberValue is Enum)
                {
                    stringValue = RalledexHelper.RalledexEnumToString((Enum)memberValue);
                }
                else
                {
                    stringValue = memberValue.ToString();
                }
            }

            return stringValue;
        }




        /// <summary>
        /// Verifies if the attribute name (keyValuePair's key) has the given name, case insensitive
        /// </summary>
        /// <param name="attribute">KeyValuePair type, with Key be the tag name (Attribute Name) and Value be the Attribute Value</param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if the name attribute matches 'name' case insensitive, otherwise False</returns>
        public static bool TryGetValueByName(this KeyValuePair<string, string> attribute, string name, out string value)
        {
            value = string.Empty;
            // The key is compared ignoring case, using the invariant culture. When the name
            // doesn't match, value is an empty string.
            bool hasValue = attribute.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase);

            if (hasValue)
            {
                value = attribute.Value;
            }

            return hasValue;
        }

        /// <summary>
        /// Verifies if the attribute (keyValuePair's key) has the given name, case insensitive and the value can be converted to a Int32
        /// </summary>
        /// <param name="attribute">KeyValuePair type, with Key be the tag name (Attribute Name) and Value be the Attribute Value</param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if the name attribute matches 'name' case insensitive and the Value can be converted to int, otherwise False</returns>
        public static bool TryGetValueByName(this KeyValuePair<string, string> attribute, string name, out int value)
        {
            // Returns false with value 0 both when the key differs and when the text is not a
            // valid Int32.
            value = 0;

            string valueString;
            bool hasValue = TryGetValueByName(attribute, name, out valueString);

            if (hasValue)
            {
                hasValue = int.TryParse(valueString, out value);
            }


            return hasValue;
        }

        /// <summary>
        /// Verifies if the attribute (keyValuePair's key) has the given name, case insensitive and the value can be converted to a UInt32
        /// </summary>
        /// <param name="attribute">KeyValuePair type, with Key be the tag name (Attribute Name) and Value be the Attribute Value</param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if the name attribute matches 'name' case insensitive and the Value can be converted to uint, otherwise False</returns>
        public static bool TryGetValueByName(this KeyValuePair<string, string> attribute, string name, out uint value)
        {
            // Returns false with value 0 when the key differs or the text is not a valid UInt32,
            // including negative numbers.
            value = 0;

            string valueString;
            bool hasValue = TryGetValueByName(attribute, name, out valueString);
            if (hasValue)
            {
                hasValue = uint.TryParse(valueString, out value);
            }

            return hasValue;
        }

        /// <summary>
        /// Verifies if the attribute (keyValuePair's key) has the given name, case insensitive and the value can be converted to a UInt64
        /// </summary>
        /// <param name="attribute">KeyValuePair type, with Key be the tag name (Attribute Name) and Value be the Attribute Value</param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>True if the name attribute matches 'name' case insensitive and the Value can be converted to UInt64, otherwise False</returns>
        public static bool TryGetValueByName(this KeyValuePair<string, string> attribute, string name, out ulong value)
        {
            // Returns false with value 0 when the key differs or the text is not a valid UInt64.
            value = 0;

            string valueString;
            bool hasValue = TryGetValueByName(attribute, name, out valueString);
            if (hasValue)
            {
                hasValue = ulong.TryParse(valueString, out value);
            }

            return hasValue;
        }




        /// <summary>
        /// Accepts the same inputs as RalledexStringToEnum. Throws InvalidDataException instead of
        /// returning the default value.
        /// </summary>
        public static TEnum GetEnumValue<TEnum>(this string stringValue)
            where TEnum : struct
        {
            TEnum enumVal = default(TEnum);

            if (!RalledexStringToEnum<TEnum>(stringValue, out enumVal))
            {
                throw new InvalidDataException(string.Format("Invalid enum value '{0}' for {1}.", stringValue, typeof(TEnum).Name));
            }

            return enumVal;
        }

        /// <summary>
        /// Returns the disk number from a physical disk id 
        /// </summary>        
        /// <param name="physicalDriveId">eg. \\.\PhysicalDrive[disk number]</param>
        /// <returns>An int disk number given by windows OS</returns>
        public static int GetDiskNumber(string physicalDriveId)
        {
            // Returns -1 when no prefix matches or the digits after the prefix don't parse. For
            // example, "\\.\PhysicalDrive3" gives 3.
            int diskNumber = -1;

            string[] prefixes = new string[] { @"\\.\PhysicalDrive", @"\\?\PhysicalDrive" };

            foreach (string prefix in prefixes)
            {
                // The prefix is compared ignoring case, so "\\.\physicaldrive3" also matches.
                if (physicalDriveId.ToLower().StartsWith(prefix.ToLower()))
                {
                    if (int.TryParse(physicalDriveId.Substring(prefix.Length), out diskNumber))
                    {
                        break;
                    }
                    else
                    {
                        // A failed int.TryParse sets the value to 0, so -1 is restored before the
                        // next prefix is tried.
                        diskNumber = -1;
                    }
                }
            }

            return diskNumber;
        }






    }
}
