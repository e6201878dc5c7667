/*
 * Simulates a fast clock: once Start is called, a timer adds a fixed jump to the mock UTC time
 * every interval. Between ticks, UtcNow adds the real time elapsed since the last tick. The timer
 * callback and UtcNow share these fields under a lock on the timer.
 */
using System;
using System.Timers;

using WelmeVio.DateTimeMocks;

namespace WelmeVio.DateTimeMocks
{
  public class RapidoMocker : IDateTimeMocker
  {

    private Timer timer;
    private DateTime mockDateTime;
    private TimeSpan changeAmount;
    private DateTime actualDateTimeAtLastChange;

    public RapidoMocker(DateTime startTimeAsLOCAL, TimeSpan changeInterval, TimeSpan changeAmount)
    {
      mockDateTime = startTimeAsLOCAL.ToUniversalTime();
      // Real elapsed time counts from construction, not from Start, so any delay before Start is
      // added to UtcNow.
      actualDateTimeAtLastChange=DateTime.UtcNow;
      timer = new Timer(changeInterval.TotalMilliseconds);
      timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
      this.changeAmount = changeAmount;
    }

    public void Start() { timer.Start(); }
    public void Stop() { timer.Stop(); }

    private void timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      lock (timer)
      {
        // Now, when the change interval passes, increasae the date time
        this.mockDateTime += changeAmount;
        actualDateTimeAtLastChange = DateTime.UtcNow;

        // Print it out for posterity
        Console.WriteLine(this.mockDateTime);
      }
    }

    public DateTime UtcNow
    {
      get 
      {
        lock (timer)
        {
          // Example: with a 1 s interval and a 1 h jump, 2.5 s after ticking begins this gives
          // start + 2 h + 0.5 s.
          return this.mockDateTime.Add(DateTime.UtcNow.Subtract(this.actualDateTimeAtLastChange));
        }
      }
    }

  }
}
