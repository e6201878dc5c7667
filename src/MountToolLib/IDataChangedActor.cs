namespace MountToolLib
{
  /// <summary>
  /// Told each time a mountable's recorded state changes.
  /// </summary>
  public interface IDataChangedActor
  {
    void DataChangedAction();
  }
}
