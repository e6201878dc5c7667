/*
 * Reports one unchanging instant: the time passed to the constructor, converted from local to UTC
 * once.
 */
using System;

using WelmeVio.DateTimeMocks;

namespace WelmeVio.DateTimeMocks
{
  public class FixedMocker : IDateTimeMocker
  {

    private DateTime fixedUTCTime;

    public FixedMocker(DateTime fixedLOCALTime)
    {
      fixedUTCTime = fixedLOCALTime.ToUniversalTime();
    }


    public DateTime UtcNow
    {
      get { return fixedUTCTime; }
    }

  }
}
