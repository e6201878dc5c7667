/*
 * Reports the real UTC clock shifted by a fixed offset set at construction; negative offsets move
 * it backward.
 */
using System;

using WelmeVio.DateTimeMocks;

namespace WelmeVio.DateTimeMocks
{
  public class AdjustedMocker : IDateTimeMocker
  {

    private TimeSpan adjustment;

    public AdjustedMocker(TimeSpan adjustment)
    {
      this.adjustment = adjustment;
    }


    public DateTime UtcNow
    {
      get { return DateTime.UtcNow.Add(adjustment); }
    }

  }
}
