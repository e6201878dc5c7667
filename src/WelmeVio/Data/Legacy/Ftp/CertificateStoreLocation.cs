namespace WelmeVio.Data.Legacy.Ftp
{
   // This is defined in "wincrypt.h".
   /// <summary>
   /// Specifies the location of certificate stores.
   /// </summary>
   public enum CertificateStoreLocation
   {
      /// <summary>
      /// Each value is a store location ID shifted left 16 bits. For example, CurrentService 262144
      /// = 4 &lt;&lt; 16.
      /// </summary>
      CurrentService = 262144,
      CurrentUser = 65536,
      CurrentUserGroupPolicy = 458752,
      LocalMachine = 131072,
      LocalMachineEnterprise = 589824,
      LocalMachineGroupPolicy = 524288,
      Services = 327680,
      Unknown = 0,
      Users = 393216
   }
}
