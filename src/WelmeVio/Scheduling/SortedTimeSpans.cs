/*
 * Holds times of day in ascending order in the times setting field, sorted once when built from
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{ 
  /// <summary>
  /// Summary description for SortedTimeSpans.
  /// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.NoSection)]
  public class SortedTimeSpans : SettingsBase
  {
    #region Variables    
    
    [Setting] protected TimeSpan[] times;
    
    #endregion
    #region Constructors    
    
    public SortedTimeSpans(SerializationInfo info, StreamingContext context) : base(info, context){}
    
    /// <summary>
    /// Sorts a copy, so the caller's array keeps its order. Duplicates are kept.
    /// </summary>
    public SortedTimeSpans(params TimeSpan[] times)
    {
      List<TimeSpan> sorted = new List<TimeSpan>(times);
      sorted.Sort();
      this.times = sorted.ToArray();
    }    

    #endregion
    #region Methods    
    public TimeSpan[] ToArray()
    {
      // Returns a fresh copy, so callers cannot reorder the stored array.
      return new List<TimeSpan>(times).ToArray();
    }

    #endregion  
  }  
}
