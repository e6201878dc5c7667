#region Using

using System;
using System.IO;
using WelmeVio.Settings;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.Data.Ftp;
using WelmeVio.BA.BackupDestinations.Fixed;

#endregion


namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// This class defines the type of the FTP Server.
    /// </summary>
    [Serializable]
    public class FTPServerType
    {
        /// <summary>
        /// The type of the FTP Server.
        /// </summary>
        private FTPServerTypeEnum serverType;

        /// <summary>
        /// Private constructur to create the server type class.
        /// </summary>
        /// <param name="type"></param>
        private FTPServerType(FTPServerTypeEnum type)
        {
            this.serverType = type;
        }

        /// <summary>
        /// The type of the FTP Server.
        /// </summary>
        public FTPServerTypeEnum ServerType
        {
            get { return serverType; }
        }

        /// <summary>
        /// Description object.
        /// </summary>
        public string Description
        {
            get { return WelmeVio.Globalization.LocalizedEnums.ToString(serverType); }
        }

        public uint DefaultPort
        {
            get
            {
                switch (serverType)
                {
                    case FTPServerTypeEnum.sftp:
                        return 22;

                    case FTPServerTypeEnum.ftp:
                        return 21;

                    case FTPServerTypeEnum.ftpsExplicit:
                        return 21;

                    case FTPServerTypeEnum.ftpsImplicit:
                        return 990;

                    default:
                        return 21;
                }
            }
        }

        /// <summary>
        /// Returns the array of all FTPServerTypeClass objects that correspond to the FTPServerTypeEnum.
        /// </summary>
        /// <returns>Array of FTPServerTypeClass objects.</returns>
        public static FTPServerType[] GetServerTypes()
        {
            FTPServerType[] Output = new FTPServerType[] {
			new FTPServerType(FTPServerTypeEnum.ftp),
			new FTPServerType(FTPServerTypeEnum.ftpsExplicit),
			new FTPServerType(FTPServerTypeEnum.ftpsImplicit),
			new FTPServerType(FTPServerTypeEnum.sftp),
		};

            return Output;
        }
    }
}
