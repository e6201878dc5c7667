using System;
using System.IO;
using System.Net;
using System.Web;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Cryptography.X509Certificates;


namespace eswrapper
{
    static class ESWUtils
    {
        private static bool isFromBad = false;
        
        public static String GetESProductName(ExchangeWebServices.ServerVersionInfo info)
        {
            if ( info.MajorVersion == 8 ) 
            {
                if ( info.MinorVersion == 0 ) {
                    return "Microsoft Exchange Server 2007";
                } else if ( info.MinorVersion == 1) {
                    return "Microsoft Exchange Server 2007 SP1";
                } else if( info.MinorVersion == 2 ) {
                    return "Microsoft Exchange Server 2007 SP2";
                } else if( info.MinorVersion == 3 ) {
                    return "Microsoft Exchange Server 2007 SP3";
                }
            } 
            else if ( info.MajorVersion == 14 )
            {
                if ( info.MinorVersion == 0 ) {
                    return "Microsoft Exchange Server 2010";
                } else if ( info.MinorVersion == 1) {
                    return "Microsoft Exchange Server 2010 SP1";
                } else if( info.MinorVersion == 2 ) {
                    return "Microsoft Exchange Server 2010 SP2";
                } else if( info.MinorVersion == 3 ) {
                    return "Microsoft Exchange Server 2010 SP3";
                }
                
            }
            else if ( info.MajorVersion == 15 )
            {
                // For major version 15, the build number picks the release rather than the minor
                // version. A build of 712 with minor build 22 is CU2, and any other 712 build is
                // CU2-v2.
                if ( info.MajorBuildNumber == 466 ) {
                    return "Microsoft Exchange Server 2013 Preview";
                } else if ( info.MajorBuildNumber == 516 ) {
                    return "Microsoft Exchange Server 2013 RTM";
                } else if ( info.MajorBuildNumber == 620 ) {
                  return "Exchange Server 2013 Cumulative Update 1 (CU1)";
                } else if( info.MajorBuildNumber == 712 && info.MinorBuildNumber == 22) {
                    return "Exchange Server 2013 Cumulative Update 2 (CU2)";                
                } else if( info.MajorBuildNumber == 712  ) {
                    return "Exchange Server 2013 Cumulative Update 2 (CU2-v2)";
                } else if( info.MajorBuildNumber == 775 ) {
                    return "Exchange Server 2013 Cumulative Update 3 (CU3)";
                } else if( info.MajorBuildNumber == 847) {
                    return "Exchange Server 2013 Service Pack 1 (SP1) (CU4)";
                }
            }
            // Any unrecognised version falls back to the 2007 name.
            return "Microsoft Exchange Server 2007";
        }
        
        
        public static String GetADGuidString(String guid )
        {
            String retStr = "";
            // Throws on null or malformed input.
            Guid gu = new Guid(guid);
            
            foreach( byte by in gu.ToByteArray())
            {
                // Each byte becomes \XX, the escaped form an LDAP filter needs to match a binary
                // objectGUID. ToByteArray gives the first three GUID fields little-endian, so the
                // byte order differs from the text form.
                retStr += "\\" + String.Format( "{0:X2}", by );   
            }
                    
            return retStr;
        }
        
        public static DirectoryEntry GetDirectoryEntry(String propName = "defaultNamingContext")
        {
            try
            {
                Logger.WriteLine("GetDirectoryEntry propName: " + propName);
                DirectoryEntry rde = new DirectoryEntry("LDAP://RootDSE");
                // Throws if RootDSE lacks the attribute. The error is rethrown as EswADException.
                String rootPath = (String)rde.Properties[propName][0];
                Logger.WriteLine("GetDirectoryEntry path: " + rootPath );
                
                DirectoryEntry retEntry = new DirectoryEntry();
                retEntry.Path = "LDAP://" + rootPath;
                retEntry.AuthenticationType = System.DirectoryServices.AuthenticationTypes.None;
                return retEntry;
            } 
            catch (Exception e) 
            {
                throw new EswADException(e.Message, e);
            }
        }
        
        public static String GetCurrentUsername()
        {
            String user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            // Strips a DOMAIN\ prefix. A name with no backslash is returned whole, because
            // LastIndexOf gives -1.
            user = user.Substring(user.LastIndexOf('\\')+1);
            return user;
        }
        
        public static String GetNameFromAddress( String address )
        {
            if ( address == null ) {
                return null;
            }
            int atIndex = address.IndexOf('@');
            String result = "";
            // An @ at position 0 or no @ at all returns the whole address.
            if ( atIndex > 0 ) {
                result = address.Substring( 0, atIndex );
            } else {
                result = address;
            }
            return result;
        }
        
        public static List<String> GetIPListFromDomain( String domain )
        {
            List<String> addressList = new List<String>();
            if ( String.IsNullOrEmpty(domain) ) {
                throw new EswException( "@@ESDiagnostics/DomainNameError@@" );
            } else if ( domain.Equals("localhost", StringComparison.OrdinalIgnoreCase) ) {
                // localhost is replaced by the machine's host name so the lookup returns its
                // network addresses rather than loopback only.
                domain = Dns.GetHostName();
                Logger.WriteLine("LocalHost name: " + domain );
            }
            try {
                IPHostEntry hostInfo = Dns.GetHostEntry(domain);
                Logger.WriteLine("Address List for: " + domain);
                foreach (IPAddress addr in hostInfo.AddressList) 
                {
                    Logger.WriteLine("ADDRESS " + addr.ToString() );
                    // Only IPv4 addresses are kept. IPv6 entries are logged but skipped.
                    if (addr.AddressFamily == AddressFamily.InterNetwork) {
                        addressList.Add( addr.ToString() );
                    }   
                }
                Logger.WriteLine("**************");
            } catch (Exception e) {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            // The domain name itself is always appended last, even when lookup failed and no IPv4
            // address was added. The list is therefore never empty.
            addressList.Add( domain );
            return addressList;
        }
        
        public static ExchangeWebServices.ExtendedPropertyType GetExtendedPropertyByID( ExchangeWebServices.ExtendedPropertyType[] extProps, int ID )
        {
            if ( extProps == null ) {
                Logger.WriteLine("GetExtendedPropertyByID: No extProps[]!!!");
                return null;
            }
            foreach( ExchangeWebServices.ExtendedPropertyType extProp in extProps )
            {
                if( extProp.ExtendedFieldURI.PropertyTag != null ) { 
                    // PropertyTag is taken to be hex with a two-character prefix, e.g. "0x1000"
                    // becomes 0x1000 = 4096. A tag that is not valid hex throws out of this
                    // method.
                    String hex = extProp.ExtendedFieldURI.PropertyTag.Substring(2);
                    if ( Convert.ToInt32( hex, 16 ) != ID ) 
                        continue;
                    return extProp;    
                }
                else if ( extProp.ExtendedFieldURI.PropertyId == ID ) {
                    return extProp;
                }
            }
             Logger.WriteLine("GetExtendedPropertyByID: Didn't find prop --> " + ID.ToString() ) ;
            return null;
        }
        
        public static String ReplaceImgLinks(String htmlBody, List<ExchangeWebServices.AttachmentType> attachments)
        {
            if (htmlBody == null || attachments == null || attachments.Count == 0) { return htmlBody; }
            Dictionary<string, ExchangeWebServices.FileAttachmentType> fileAttachments = new Dictionary<string, ExchangeWebServices.FileAttachmentType>();
            foreach (ExchangeWebServices.AttachmentType one in attachments)
            {
                // Only file attachments with a real content id can be matched to a cid link. A
                // duplicate content id makes Add throw, and the exception leaves this method.
                if (one is ExchangeWebServices.FileAttachmentType && !String.IsNullOrEmpty(one.ContentId) && one.ContentId != "unk")
                {
                    fileAttachments.Add (one.ContentId, one as ExchangeWebServices.FileAttachmentType );
                } 
            }
            // Local temporary folder where the inline attachments are saved
            var tempAttachPath = Path.GetTempPath() + "attachments\\";
            // Download location that will be subsituted in place of existing CID location
            string clientDownloadPath = "src=\"file:///" + tempAttachPath;
            
            int srcIndex = 0, beginIndex = 0, endIndex = 0, oLength = 0;
            String id = "";
            ExchangeWebServices.FileAttachmentType file = null;
            
            do
            {
                // start by finding opening image tag
                srcIndex = htmlBody.IndexOf("<img", oLength);
                if (srcIndex < 0)
                    break;
                // next, move to the source of the image
                srcIndex = htmlBody.IndexOf("src=\"cid:", srcIndex);
                // A match at index 0 is also treated as not found. Note that this search is not
                // limited to the current img tag.
                if (srcIndex < 1)
                    break;
                
                // Skips the 9 characters of src="cid: so the slice up to the next double quote is
                // the bare content id. Example: src="cid:img1" gives id img1.
                beginIndex = srcIndex + 9;
                endIndex = htmlBody.IndexOf('\"', beginIndex);
                id = htmlBody.Substring (beginIndex, endIndex - beginIndex);
                if (fileAttachments.TryGetValue (id, out file) && file != null && SaveAttachment(file, tempAttachPath))
                {
                    // remove the old link and replace it with a link to our temp folder
                    htmlBody = htmlBody.Remove(srcIndex, beginIndex - srcIndex);
                    htmlBody = htmlBody.Insert(srcIndex, clientDownloadPath);
                    // Resumes the search after the end of the replaced src value, so the rewritten
                    // tag is not matched again. A missing closing quote ends the loop, leaving later
                    // images unchanged.
                    oLength = htmlBody.IndexOf('\"', srcIndex + clientDownloadPath.Length);
                    if (oLength < 0)
                        break;
                }
                else
                {
                    // No usable attachment, or the save failed: the cid link stays and the search
                    // resumes after its closing quote.
                    oLength = endIndex;
                }
            } while (oLength > 0);
            
            return htmlBody;
        }

        // Cannot Constrain to Enum, so have to do this!!
        public static T GetEnumByName<T>(String strValue)
        {
            foreach (String strValuesOption in Enum.GetNames(typeof(T)))
            {

                if (strValue == strValuesOption)
                {
                     return (T)Enum.Parse(typeof(T), strValuesOption);
                }
            }
            // An unmatched name returns the enum value 0, which may not be a defined member.
            // Matching is case-sensitive.
            return (T)Enum.ToObject(typeof(T), 0);
        }
        
        private static bool SaveAttachment(ExchangeWebServices.FileAttachmentType attachment, string path) 
        {
            try
            {
                string basePath = Path.GetFullPath(path);
                // The trailing separator makes the prefix test above match whole folder names
                // only, so a sibling such as attachmentsX does not pass.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                string filePath = Path.GetFullPath(Path.Combine(basePath, attachment.ContentId));
                // Rejects any content id that resolves outside the temp folder, or to the folder
                // itself, for example one holding ..\ or a rooted path. Nothing is written in that
                // case.
                if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || filePath.Length <= basePath.Length)
                {
                    return false;
                }
                
                Directory.CreateDirectory(path);
                
                File.WriteAllBytes(filePath, attachment.Content);
            } 
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
            return true;
        }
        
        public static void DebugXML( ref string xmlData ) 
        {
        }
    }
}
