using System;

namespace WelmeVio
{
  /// <summary>
  /// ToNullableForJson maps DateTime.MinValue and MaxValue to null; ForJson maps only MinValue, to
  /// 1970-01-01 UTC, and leaves MaxValue as is.
  /// </summary>
  public static class DateTimeExtensions
  {
    public static Nullable<DateTime> ToNullableForJson(this DateTime dt) {
      // return Nullable if datetime is a sentinel value or else equals itself
      if (dt == DateTime.MinValue) return null;
      if (dt == DateTime.MaxValue) return null;
      return dt;
    }
    public static Nullable<DateTime> ToNullableForJson(this Nullable<DateTime> dt) {
      if (!dt.HasValue) return dt;
      return ToNullableForJson(dt.Value);
    }

    /// <summary>
    /// Never returns null for a non-null input, so callers that need a date always get one.
    /// </summary>
    public static Nullable<DateTime> ForJson(this DateTime dt)
    {
      // This one returns a valid value for min value
      if (dt == DateTime.MinValue)
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      return dt;
    }
    public static Nullable<DateTime> ForJson(this Nullable<DateTime> dt)
    {
      if (!dt.HasValue) return dt;
      return ForJson(dt.Value);
    }

    public static string ToISO8601UtcString(this DateTime dt)
    {
      return DateTimeEx.ToISO8601UtcString(dt);
    }

    /// <summary>
    /// The UTC time and then the local time, sortable and fit for a file name, e.g.
    /// "20261213T140500Z_20261213T150500".
    /// </summary>
    public static string ToSortableUtcAndLocalFileFriendlyString(this DateTime dt)
    {
      return dt.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture)
        + "_" + dt.ToLocalTime().ToString("yyyyMMdd'T'HHmmss", System.Globalization.CultureInfo.InvariantCulture);
    }
  }
}
