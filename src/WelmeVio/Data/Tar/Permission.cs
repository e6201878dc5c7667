using System;

namespace WelmeVio.Data.Tar
{
   /// <summary>
   /// Specifies the permission of an item.
   /// </summary>
   [Flags]
   public enum Permission
   {
      /// <summary>
      /// Execution of a file (or search in a folder) is set by user ID.
      /// </summary>
      ExecuteByUserID = 2048,

      /// <summary>
      /// Execution of a file (or search in a folder) is set by group ID.
      /// </summary>
      ExecuteByGroupID = 1024,

      /// <summary>
      /// Restricted deletion (sticky bit).
      /// </summary>
      RestrictedDeletion = 512,

      /// <summary>
      /// Reading by owner.
      /// </summary>
      ReadByOwner = 256,

      /// <summary>
      /// Writing by owner.
      /// </summary>
      WriteByOwner = 128,

      /// <summary>
      /// Executing a file or searching a folder by the owner.
      /// </summary>
      ExecuteByOwner = 64,

      /// <summary>
      /// Reading by group.
      /// </summary>
      ReadByGroup = 32,

      /// <summary>
      /// Writing by group.
      /// </summary>
      WriteByGroup = 16,

      /// <summary>
      /// Executing by group.
      /// </summary>
      ExecuteByGroup = 8,

      /// <summary>
      /// Reading by anyone else.
      /// </summary>
      ReadByOther = 4, 

      /// <summary>
      /// Writing by anyone else.
      /// </summary>
      WriteByOther = 2,

      /// <summary>
      /// Executing by anyone else.
      /// </summary>
      ExecuteByOther = 1,

      /// <summary>
      /// No permission.
      /// </summary>
      None = 0
   }
}
