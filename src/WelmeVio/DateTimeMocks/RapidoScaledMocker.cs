/*
 * Simulates a clock running at a multiple of real time. Mock UTC is the start time plus the real
 * time elapsed since Start, multiplied by scale. Before Start is called, it reports the start time
 * unchanged.
 */
using System;
using System.Timers;

using WelmeVio.DateTimeMocks;

namespace WelmeVio.DateTimeMocks
{
  public class RapidoScaledMocker : IDateTimeMocker
  {

    private DateTime startTime;
    private DateTime actualTimeStarted = DateTime.MinValue;
    private DateTime actualTimeStopped;
    private double scale;

    private bool started;
    private bool stopped;

    public RapidoScaledMocker(DateTime startTimeAsLOCAL, double scale)
    {
      started = false;
      stopped = false;
      this.startTime = startTimeAsLOCAL.ToUniversalTime();
      this.scale = scale;
    }

    /// <summary>
    /// Calling Start again restarts measurement from now, clears any stop and discards earlier
    /// elapsed time.
    /// </summary>
    public void Start() { started=true; stopped=false; actualTimeStarted = DateTime.Now; }
    public void Stop() { stopped=true; actualTimeStopped=DateTime.Now; }

    public DateTime UtcNow
    {
      get 
      {
        // When stopped it returns the scaled mock time frozen at the stop moment.
        if (stopped && started)
          return startTime + TimeSpan.FromMilliseconds((actualTimeStopped - actualTimeStarted).TotalMilliseconds * scale);
        if (!started) return startTime;
        TimeSpan elapsed = DateTime.Now - actualTimeStarted ;
        // Example: with scale 60, 2 s of real time becomes 120,000 ms, so two mock minutes have
        // passed.
        TimeSpan adjusted = TimeSpan.FromMilliseconds(elapsed.TotalMilliseconds * scale);
        return startTime + adjusted;
      }
    }


  }
}
