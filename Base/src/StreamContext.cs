/*
 * Holds one connection's framing state: a 1024-byte write buffer and read buffer, each wrapped in
 * a MemoryStream with a UTF-8 BinaryWriter or BinaryReader. A message is written by calling the
 * typed Write helpers, which fill WriteBuffer from offset 0, and then Write(), which sends
 * everything up to the current position and rewinds. Reading is the reverse: Read() pulls one
 * chunk of at most 1024 bytes into ReadBuffer and rewinds, the Read helpers parse it, and
 * PostReadCheck confirms all received bytes were consumed. The partial files for chat, login and
 * speed build on these primitives.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Base
{
  public partial class StreamContext: IDisposable
  {
    /// <summary>
    /// This is the upper bound for one message in either direction; the MemoryStreams wrap these
    /// fixed arrays and cannot grow past them.
    /// </summary>
    public const int BufferSize = 1024;
    private byte[] ReadBuffer = new byte[BufferSize];
    private byte[] WriteBuffer = new byte[BufferSize];
    /// <summary>
    /// Scratch space for decoding string blocks, sized like the buffers so any block taken from
    /// ReadBuffer fits.
    /// </summary>
    private char[] InputCharBuffer = new char[BufferSize];

    private GenericStream Stream;
    private BinaryWriter Writer;
    private BinaryReader Reader;
    private MemoryStream WriterMemory;
    private MemoryStream ReaderMemory;

    public int LastReadByteCount { get; private set; }
    public int LastWriteByteCount { get; private set; }

    public StreamContext(GenericStream stream)
    {
      Stream = stream;
      WriterMemory = new MemoryStream(WriteBuffer);
      ReaderMemory = new MemoryStream(ReadBuffer);
      Writer = new BinaryWriter(WriterMemory, Encoding.UTF8);
      Reader = new BinaryReader(ReaderMemory, Encoding.UTF8);
    }

    public string Info
    {
      // Yields the concrete stream type name, e.g. "SecureClientStream" or "UnsecureStream".
      get { return Stream.GetType().Name; }
    }

    /// <summary>
    /// When true, Dispose only logs and leaves the reader, writer and stream open.
    /// </summary>
    public bool PreventDisposal;
    public void Dispose()
    {
      if (PreventDisposal == false)
      {
        // Disposing the BinaryReader and BinaryWriter also disposes their MemoryStreams; the
        // GenericStream then disposes the connection stream.
        Reader.Dispose();
        Writer.Dispose();
        Stream.Dispose();
        Logger.Log("StreamContext is disposed.");
      }
      else
      {
        Logger.Log("StreamContext is not disposed because the PreventDisposal flag is TRUE.");
      }
    }

    /// <summary>
    /// Bytes skipped by WriteSpace are never overwritten, so padding carries whatever earlier
    /// messages left there until this clears both arrays.
    /// </summary>
    public void ZeroOutBuffers()
    {
      for (int i = 0; i < ReadBuffer.Length; ++i)
      {
        ReadBuffer[i] = 0;
      }

      for (int i = 0; i < WriteBuffer.Length; ++i)
      {
        WriteBuffer[i] = 0;
      }
    }

    public void Write()
    {
      // Sends only the bytes written so far, then rewinds so the next message starts at offset 0;
      // LastWriteByteCount keeps the size for callers.
      Stream.Write(WriteBuffer, 0, (int)WriterMemory.Position);
      LastWriteByteCount = (int)WriterMemory.Position;
      WriterMemory.Position = 0;
    }

    public void Read()
    {
      // One Stream.Read call; the message parsers assume it returns one whole message, which
      // PostReadCheck verifies afterwards.
      LastReadByteCount = Stream.Read(ReadBuffer, 0, ReadBuffer.Length);
      if (LastReadByteCount == 0)
      {
        throw new InvalidOperationException($"Read a byte count of 0. This occurs if the other side has closed the connection.");
      }
      ReaderMemory.Position = 0;
    }

    public void WriteSpace(int byteCount)
    {
      WriterMemory.Position += byteCount;
    }

    public void WriteSpaceUntil(int limit)
    {
      // This is equivalent to setting Position to limit; a limit below the current position moves
      // it back.
      WriterMemory.Position += limit - WriterMemory.Position;
    }

    public void ReadSpace(int byteCount)
    {
      ReaderMemory.Position += byteCount;
    }

    public void ReadSpaceUntil(int limit)
    {
      ReaderMemory.Position += limit - ReaderMemory.Position;
    }

    public void PostReadCheck()
    {
      // Catches a mismatch between the writer and reader layouts, or a message split across two
      // Read calls or merged with another.
      if (LastReadByteCount != ReaderMemory.Position)
      {
        throw new InvalidOperationException($"{LastReadByteCount} bytes were read from the network but {ReaderMemory.Position} bytes were read from the ReadBuffer.");
      }
    }

    public void WriteByte(byte value)
    {
      Writer.Write(value);
    }

    public byte ReadByte()
    {
      return Reader.ReadByte();
    }

    public byte ReadByte(byte expectedValue)
    {
      byte result = Reader.ReadByte();
      if (result != expectedValue)
      {
        throw new InvalidOperationException($"ReadByte did not yield the expected value {expectedValue}.");
      }
      return result;
    }

    public void WriteBytes(byte[] bytes)
    {
      // Checks the 1024-byte limit before writing; for example, position 1000 plus 30 bytes gives
      // 1030 and throws.
      int newPos = (int)WriterMemory.Position + bytes.Length;
      if (newPos > BufferSize)
      {
        throw new InvalidOperationException($"We would write more than {newPos} Byte: {(int)WriterMemory.Position} + {bytes.Length}");
      }
      Writer.Write(bytes);
    }

    public byte[] ReadBytes(int count)
    {
      return Reader.ReadBytes(count);
    }

    public void WriteInt(int value)
    {
      Writer.Write(value);
    }

    public int ReadInt()
    {
      return Reader.ReadInt32();
    }

    public int ReadInt(int expectedValue)
    {
      int result = Reader.ReadInt32();
      if (result != expectedValue)
      {
        throw new InvalidOperationException($"ReadInt did not yield the expected value {expectedValue}.");
      }
      return result;
    }

    public void WriteUInt(uint value)
    {
      Writer.Write(value);
    }

    public uint ReadUInt()
    {
      return Reader.ReadUInt32();
    }

    public uint ReadUInt(uint expectedValue)
    {
      uint result = Reader.ReadUInt32();
      if (result != expectedValue)
      {
        throw new InvalidOperationException($"ReadUInt did not yield the expected value {expectedValue}.");
      }
      return result;
    }

    public void WriteString(string value)
    {
      Writer.Write(value);
    }

    public string ReadString()
    {
      return Reader.ReadString();
    }

    public void WriteLong(long value)
    {
      Writer.Write(value);
    }

    public long ReadLong()
    {
      return Reader.ReadInt64();
    }

    public void WriteDouble(double value)
    {
      Writer.Write(value);
    }

    public double ReadDouble()
    {
      return Reader.ReadDouble();
    }

    /// <summary>
    /// Writes one byte per character, keeping only the low 8 bits, directly into WriteBuffer, then
    /// a single zero byte if the string is shorter than the block. The position advances by
    /// byteCount whatever the string length, and the string may not be longer than byteCount.
    /// </summary>
    public void WriteStringBlock_Ascii(string value, int byteCount)
    {
      Span<byte> destination = WriteBuffer.AsSpan((int)WriterMemory.Position, byteCount);

      int i = 0;
      for (; i < value.Length; ++i)
      {
        destination[i] = (byte)value[i];
      }
      if (i < byteCount)
      {
        destination[i] = 0;
      }
      WriterMemory.Position += byteCount;
    }

    /// <summary>
    /// Copies bytes until the first zero or byteCount, widening each to a char; for example,
    /// 'a','b',0 in an 8-byte block returns "ab" and still advances 8 bytes.
    /// </summary>
    public string ReadStringBlock_Ascii(int byteCount)
    {
      Span<char> inputCharSpan = BorrowInputCharSpan(byteCount);
      Span<byte> source = ReadBuffer.AsSpan((int)ReaderMemory.Position, byteCount);

      int i = 0;
      while (i < byteCount)
      {
        if (source[i] == 0)
        {
          break;
        }

        inputCharSpan[i] = (char)source[i];
        ++i;
      }
      ReaderMemory.Position += byteCount;

      return inputCharSpan.Slice(0, i).ToString();
    }


    /// <summary>
    /// Stores each character as two bytes, low byte first, directly into WriteBuffer, bypassing the
    /// BinaryWriter, so the position is advanced by hand. At most byteCount/2 characters fit. A
    /// shorter string is followed by two zero bytes: "Hi" in 64 bytes gives 'H',0,'i',0,0,0, and
    /// the remaining 58 bytes are left as they were.
    /// </summary>
    public void WriteStringBlock(string value, int byteCount)
    {
      Span<byte> destination = WriteBuffer.AsSpan((int)WriterMemory.Position, byteCount);
      WriterMemory.Position += byteCount;

      int j = 0;
      int i = 0;
      for (; i < value.Length && j < byteCount; ++i)
      {
        destination[j++] = (byte)(value[i] & 255);
        destination[j++] = (byte)(value[i] >> 8);
      }
      if (j < byteCount)
      {
        destination[j] = 0;
        destination[j + 1] = 0;
      }
    }

    /// <summary>
    /// Rebuilds characters from byte pairs until a pair of zero bytes or the end of the block, so a
    /// string that fills the whole block needs no terminator. The position advances by byteCount
    /// regardless of where the string ends.
    /// </summary>
    public string ReadStringBlock(int byteCount)
    {
      Span<char> inputCharSpan = BorrowInputCharSpan(byteCount);
      Span<byte> source = ReadBuffer.AsSpan((int)ReaderMemory.Position, byteCount);
      ReaderMemory.Position += byteCount;

      int i = 0;
      int j = 0;
      while (j < byteCount)
      {
        if (source[j] == 0 && source[j + 1] == 0)
        {
          break;
        }

        // Operands are evaluated left to right, so the first byte of each pair is the low byte,
        // matching WriteStringBlock.
        inputCharSpan[i++] = (char)(source[j++] | source[j++] << 8);
      }

      return inputCharSpan.Slice(0, i).ToString();
    }

    /// <summary>
    /// Caller should avoid the possiblity of further writes while having the span in use
    /// </summary>
    private Span<char> BorrowInputCharSpan(int byteCount)
    {
      // Callers return span.ToString(), which copies the characters, so later reuse of
      // InputCharBuffer does not alter strings already returned.
      return InputCharBuffer.AsSpan(0, byteCount);
    }
  }
}
