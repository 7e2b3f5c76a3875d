/*
 * Frames speed-test messages whose length is set by SparkSize: after the fields, the position is
 * moved to SparkSize, so the record is exactly SparkSize bytes long. The down fields take 13 bytes
 * and the up fields 23, so SparkSize has to lie between that and BufferSize (1024).
 */
namespace Base
{
  public partial class StreamContext
  {
    public void Write(SpeedDownSpark down)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_Speed);

      WriteInt(down.SparkSize);
      WriteInt(down.Number);

      // For example, with SparkSize 512, 499 padding bytes follow the 13 bytes of fields.
      WriteSpaceUntil(down.SparkSize);

      Write();
    }

    public bool Read(out SpeedDownSpark down)
    {
      down = new();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_Speed);

      down.SparkSize = ReadInt();
      down.Number = ReadInt();

      // The reader skips to the same offset, so PostReadCheck passes only if SparkSize matches the
      // bytes actually received.
      ReadSpaceUntil(down.SparkSize);

      PostReadCheck();
      return true;
    }


    public void Write(SpeedUpSpark up)
    {
      WriteUInt(Pack.Starter);
      WriteByte(Pack.Starter_Speed);

      WriteInt(up.SparkSize);
      WriteInt(up.Number);

      WriteByte(up.IsFinal);
      WriteDouble(up.DeltaTicks);
      WriteByte(up.CheckPassed);

      WriteSpaceUntil(up.SparkSize);

      Write();
    }

    public bool Read(out SpeedUpSpark up)
    {
      up = new();

      Read();
      ReadUInt(Pack.Starter);
      ReadByte(Pack.Starter_Speed);

      up.SparkSize = ReadInt();
      up.Number = ReadInt();
      up.IsFinal = ReadByte();
      up.DeltaTicks = ReadDouble();
      up.CheckPassed = ReadByte();

      ReadSpaceUntil(up.SparkSize);

      PostReadCheck();
      return true;
    }
  }
}
