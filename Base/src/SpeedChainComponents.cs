using System;

namespace Base
{
  public struct SpeedDownSpark
  {
    /// <summary>
    /// Total packet length that the stream pads up to with WriteSpaceUntil/ReadSpaceUntil.
    /// </summary>
    public int SparkSize;
    public int Number; //identifies the value in the segment
    public SpeedDownSpark()
    {
      SparkSize = 0;
      Number = 0;
    }
  }

  public struct SpeedUpSpark
  {
    public int Number; //identifies the value in the segment
    public int SparkSize;
    public byte IsFinal;
    /// <summary>
    /// Sent on the wire as a double.
    /// </summary>
    public double DeltaTicks; //DateTime.Now.Ticks.

    /// <summary>
    /// 0 is the value set by the constructor and is not one of the listed codes.
    /// </summary>
    public byte CheckPassed; //1:success, 2:missed Number or SparkSize, 3: failed

    public SpeedUpSpark()
    {
      Number = 0;
      SparkSize = 0;
      IsFinal = 0;
      DeltaTicks = 0;
      CheckPassed = 0;
    }

  }
}
