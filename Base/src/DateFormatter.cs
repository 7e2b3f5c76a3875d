/*
 * Turns a DateTime tick count into a culture-independent "yyyy-MM-dd HH:mm:ss" string; a count
 * outside DateTime's range makes the constructor throw.
 */
using System;
using System.Globalization;

namespace Base
{
  public class DateFormatter
  {
    public static string TicksToDateString(long ticks)
    {
      return new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
  }
}
