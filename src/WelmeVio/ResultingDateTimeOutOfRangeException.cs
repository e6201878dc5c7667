/*
 * Exception that carries the DateTime which fell out of range, exposed through OutOfRangeDateTime;
 * it supplies no message of its own.
 */
using System;

namespace WelmeVio
{
  [Serializable]
  public class ResultingDateTimeOutOfRangeException : ApplicationException
  {

    private DateTime outOfRangeDateTime;
    public DateTime OutOfRangeDateTime
    {
      get { return outOfRangeDateTime; }
    }

    public ResultingDateTimeOutOfRangeException(DateTime outOfRangeDateTime)
    {
      this.outOfRangeDateTime = outOfRangeDateTime;
    }

  }
}
