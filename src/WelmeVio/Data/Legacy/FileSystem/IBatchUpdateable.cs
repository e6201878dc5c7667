namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Defines a set of methods used to efficiently raise events.
   /// </summary>
   public interface IBatchUpdateable
   {
      /// <summary>
      /// Marks the beginning of a batch update.
      /// </summary>
      void BeginUpdate();

      /// <summary>
      /// Marks the beginning of a batch update which may raise the specified events and will set
      /// the specified user data. 
      /// </summary>
      /// <param name="events">A combination of <see cref="FileSystemEvents"/> flags identifying which events are to be
      /// raised when <see cref="IBatchUpdateable.EndUpdate()"/> is called.</param>
      /// <param name="userData">User-supplied data to set upon completion.</param>
      void BeginUpdate( FileSystemEvents events, object userData );

      /// <summary>
      /// Marks the end of a batch update.
      /// </summary>
      void EndUpdate();

      /// <summary>
      /// Marks the end of a batch update.
      /// </summary>
      void EndUpdate( FileSystemEvents events, object userData );
   }
}
