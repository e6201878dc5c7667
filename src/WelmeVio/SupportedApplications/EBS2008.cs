/*
 * Finds the EBS product bin directory from the ProductBinDir registry string under
 * HKLM\SOFTWARE\Microsoft\WSSG, expands environment variables in it, and builds on that path.
 * ProductBinDir throws EBSNotInstalledException when the lookup yields null or empty, so
 * BusinessApplicationsAddInDir throws as well. IsManagementServer returns false in that case
 * instead, and it also requires the directory to exist. The registry is re-read on every property
 * access; nothing is cached.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using WelmeVio.Win32;

namespace WelmeVio.SupportedApplications
{
  #region EBS Exceptions
  [Serializable]
  public class EBSNotInstalledException : ApplicationException
  {
    public EBSNotInstalledException()
      : base() { }

    public EBSNotInstalledException(Exception innerException) 
      : base(null, innerException)
    {
      
    }
  }
  #endregion

  [Serializable]
  public class EBS2008
  {
    #region Constants
    private const string MANAGEMENT_SERVER_REGISTRY_KEY = @"SOFTWARE\Microsoft\WSSG";

    #endregion
   
    #region Accessible Properties

    public string ProductBinDir
    {
      get
      {
        string productBinDir = GetProductBinDir();
        if (String.IsNullOrEmpty(productBinDir))
        {
          throw new EBSNotInstalledException();
        }
        else
        {
          return productBinDir;
        }
      }
    }


    public string BusinessApplicationsAddInDir
    {
      get
      {
        // Resolves ProductBinDir first, so this throws EBSNotInstalledException rather than
        // combining with a missing base path.
        return Path.Combine(ProductBinDir, @"Registration\Tabs\BusinessApplications");
      }
    }


    public bool IsManagementServer
    {
      get
      {
        string productBinDir = GetProductBinDir();

        if (String.IsNullOrEmpty(productBinDir))
        {
          return false;
        }
        else
        {
          try
          {
            // A registry value can still name a folder that is gone, so the value alone is not
            // enough; any exception from the check also counts as not installed.
            return Directory.Exists(productBinDir);
          }
          catch
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Returns the name of the management server
    /// </summary>
    public string GetManagementServerName()
    {
      // The management server answers the add-in's detection request (this machine, else the
      // domain's PDC).
      return new WelmeVio.BA.EBS.ManagementServerDetector.Client().GetManagementServerName();
    }
    #endregion
    
    #region Constructors 
    public EBS2008()
    {
    }
    #endregion

    #region Private Methods

    private static string GetProductBinDir()
    {
      try
      {
        String productBinDIr = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, MANAGEMENT_SERVER_REGISTRY_KEY, "ProductBinDir");
        // Any exception from the read or the expansion falls to the catch and yields null, which
        // both properties treat as not installed.
        return Environment.ExpandEnvironmentVariables(productBinDIr);
      }
      catch
      {
        return null; 
      }
    }
    #endregion
  }
}
