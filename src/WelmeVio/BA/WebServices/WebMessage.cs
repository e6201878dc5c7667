using System;
using WelmeVio.BA;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Software;
using System.Xml;

namespace WelmeVio.BA.WebServices
{
    public enum MessageType
    {
        update = 0,
        specific_version = 1,
        general = 2
    }

    public  class WebMessage : IComparable<WebMessage>
    {
        private const string textTag = "text" ;
        private const string urlTag = "url";
        private const string urgentTag = "urgent";
        private const string keyTag = "key";
        private const string typeTag = "type";
        private const string maximumTargetVersionTag = "maximum_target_version";
        private const string minimumTargetVersionTag = "minimum_target_version";
        private const string targetAllLessThanTag = "target_lessthan_version" ;

        private MessageType type;
        private string text ;
        private string url ;
        private string key ;
        /// <summary>
        /// These start as empty strings, so an absent range tag means no bound rather than a null.
        /// </summary>
        private string maximumTargetVersion = string.Empty;
        private string minimumTargetVersion = string.Empty;
        private bool urgent ;


        public WebMessage(XmlNode message)
        {

           // Any parse failure is logged and swallowed, so the object can be left part-filled.
           // Fields read before the failure keep their values, and the rest stay at their
           // defaults.
           try
            {
                foreach (XmlNode node in message) 
                {
                    // The text, url and key use InnerXml, so markup inside them is kept as
                    // written. The version tags use InnerText.
                    if (node.Name == textTag)
                        text = node.InnerXml;

                    if (node.Name == urlTag)
                        url = node.InnerXml;

                    if (node.Name == urgentTag)
                        urgent = Boolean.Parse(node.InnerText);

                    if (node.Name == keyTag)
                        key = node.InnerXml;

                    if (node.Name == maximumTargetVersionTag)
                        maximumTargetVersion = node.InnerText ;

                    if (node.Name == minimumTargetVersionTag)
                        minimumTargetVersion = node.InnerText ;

                }

                // The type comes from an attribute of the message element, not from a child node,
                // and must match an enum name exactly. If it is missing or unknown the catch below
                // is taken and the type stays update (0).
                type = (MessageType)Enum.Parse(typeof(MessageType), message.Attributes.GetNamedItem(typeTag).Value);
            }
            catch
            {
                EventLog.LogEvent(EventLevel.Debug, "Web com", "Message failed", "The PrineRex server attempted to send a message to the message panel but initialization failed." );
            }

        }

        public string MaximumTargetVersion
        {
            get 
            {
                return maximumTargetVersion ;
            }
        }

        public string MinimumTargetVersion
        {
            get
            {
                return minimumTargetVersion;
            }
        }

        public MessageType Type
        {
            get 
            {
                return type ;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        public string URL
        {
            get
            {
                return url ;
            }
        }

        public string Key 
        {
            get
            {
                return key ;
            }
        }

        public bool Urgent
        {
            get
            {
                return urgent ;
            }
        }

        /// <summary>
        /// Checks the target version range of the message against our current InternalVersion.  If we are outside it we return
        /// false indicating this message doesn't apply to us.
        /// </summary>
        public bool AppliesToThisVersion()
        {
            // The version is read from preferences at every call, not cached at construction.
            String currentInternalVersion = BasicPreferences.GetInstance().InternalVersion;
            return this.AppliesToThisVersion(currentInternalVersion);
        }

        /// <summary>
        /// Performs the logic to determine if this message should be displayed for this version.  
        /// Extrapolated to a new method so we can do unit tests easier.
        /// </summary>
        /// <param name="internalVersion"></param>
        private bool AppliesToThisVersion(string internalVersion)
        {
            // Update notices show only while a newer release is reported for the installed
            // edition, desktop or not. If none is, the version range is never checked.
            if (this.type == MessageType.update)
            {
                VersionInfo henceVersion;

                if (WelmeVio.Software.Software.Instance.IsDesktop)
                    henceVersion = VersionInfo.BADesktop;
                else
                    henceVersion = VersionInfo.BA;

                if (!henceVersion.IsNewVersionAvailable(out _))
                {
                    return false;
                }
            }


            // break our internal (and message) versions up into variables
            string[] minTargetVersionParts = this.minimumTargetVersion.Split('.');
            string[] maxTargetVersionParts = this.maximumTargetVersion.Split('.');
            // Only as many parts as the internal version has are compared. Extra parts in a bound
            // are ignored, so internal 5.2 meets a minimum of 5.2.7.
            string[] internalVersionParts = internalVersion.Split('.');

            // preset the indicator that we're already ahead of the internal version.
            bool alreadyAppliesForInternalToMinTarget = false;
            bool alreadyAppliesForInternalToMaxTarget = false;

            // Walks the internal version part by part, from most to least significant. Once a part
            // is strictly above the minimum (or below the maximum), later parts no longer matter
            // for that bound. Example: internal 5.2.9 against minimum 5.3.0 fails at the second
            // part; against maximum 5.3.0 the second part sets the flag, so the 9 is never
            // compared with the 0.
            for (int i = 0; i < internalVersionParts.Length; i++)
            {
                // check if this version applies for us according to the minimum target version
                if (this.minimumTargetVersion != null)
                {
                    // An empty or shorter bound constrains only the parts it has. A minimum of "5"
                    // admits 5.x.y, and an empty string yields one empty part, so there is no
                    // limit on that side.
                    if ( i < minTargetVersionParts.Length 
                      && string.IsNullOrEmpty(minTargetVersionParts[i]) == false 
                      && alreadyAppliesForInternalToMinTarget == false )
                    {
                        // Comparison is numeric per dot-separated part, so "10" ranks above "9". A
                        // part that is not an integer makes int.Parse throw, and the exception is
                        // not caught here.
                        if (int.Parse(internalVersionParts[i]) < int.Parse(minTargetVersionParts[i]))
                        {
                            return false;   // this internal version is older than the target
                        }

                        if (int.Parse(internalVersionParts[i]) > int.Parse(minTargetVersionParts[i]))
                        {
                            alreadyAppliesForInternalToMinTarget = true; // this internal version is ahead of the target
                        }

                    }
                }

                // check if this version applies for us according to the maximum target version
                if (this.maximumTargetVersion != null)
                {
                    if ( i < maxTargetVersionParts.Length 
                      && string.IsNullOrEmpty(maxTargetVersionParts[i]) == false 
                      && alreadyAppliesForInternalToMaxTarget == false)
                    {
                        if (int.Parse(internalVersionParts[i]) > int.Parse(maxTargetVersionParts[i]))
                        {
                            return false;   // This version is newer than the target - doesn't apply.
                        }

                        if (int.Parse(internalVersionParts[i]) < int.Parse(maxTargetVersionParts[i]))
                        {
                            alreadyAppliesForInternalToMaxTarget = true; // this internal version is less than the target.
                        }

                    }
                }

            } // end for loop

            // else return true if all the checks (above) passed.
            return true;

        }

        /// <summary>
        /// Compares the messages by their keys.
        /// </summary>
        public int CompareTo(WebMessage other)
        {
            // Ordering is by key with the culture-sensitive string comparison. A message whose key
            // tag was absent has a null key, and calling this on it throws.
            return this.key.CompareTo(other.key) ;
        }


    } // end of class
}
