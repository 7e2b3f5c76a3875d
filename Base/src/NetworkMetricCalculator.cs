namespace Base
{
  public class NetworkMetricCalculator
  {
    /// <summary>
    /// Messages per second; deltaTicks counts 100 ns ticks.
    /// </summary>
    public static double GetSparkRate(double deltaTicks, int count)
    {
      return count / (deltaTicks / TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// MBit/s for messages of sparkSize bytes at the given rate per second.
    /// </summary>
    public static double GetBitRate(double sparkRate, int sparkSize)
    {
      return sparkRate * sparkSize * 8 / 1000000.0;
    }

    public static string GetSummary(double deltaTicks, int count, int sparkSize)
    {
      double sparkRate = GetSparkRate(deltaTicks, count);
      return $"{count} sparks of {sparkSize} bytes in {deltaTicks / TimeSpan.TicksPerSecond:F2} s: {sparkRate:F1} sparks/s, {GetBitRate(sparkRate, sparkSize):F2} MBit/s";
    }
  }
}
