/*
 * Log stamps each line with the wall-clock time or the time since start, and optionally the
 * thread, and hands it to the one shared Instance. The instance appends the line to its file and
 * to a bounded queue, which GetLog joins. Until Instance is assigned, for example with the result
 * of CreateFileLogger, Log drops lines and GetLog returns "". One static lock serializes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Base
{
  /// <summary>
  /// Appends each line to a file and keeps the last lines in memory for the report mail.
  /// </summary>
  public class Logger
  {
    public static Logger Instance;
    public static bool RelativeTimestamp;
    public static bool LogThreadName;

    private static readonly object SyncObject = new object();
    /// <summary>
    /// This is set when Logger's static fields are initialized, so relative stamps count from then,
    /// not from process start.
    /// </summary>
    private static readonly DateTime StartTime = DateTime.Now;

    private string FileName;
    private int MaxLineCount;
    private Queue<string> Lines = new Queue<string>();

    public static Logger CreateFileLogger(string fileName, int maxLineCount)
    {
      FileSystem.LeaveExistingDirectory(Path.GetDirectoryName(fileName));
      return new Logger { FileName = fileName, MaxLineCount = maxLineCount };
    }

    public static void Log(string text)
    {
      lock (SyncObject)
      {
        if (Instance == null)
        {
          return;
        }

        // The "hh" format drops whole days, so after 25 h 5 min the relative stamp reads
        // "01:05:00.000".
        string time = RelativeTimestamp ? (DateTime.Now - StartTime).ToString(@"hh\:mm\:ss\.fff") : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        string thread = LogThreadName ? $" [{Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString()}]" : "";
        Instance.Append($"{time}{thread} {text}");
      }
    }

    public static string GetLog()
    {
      lock (SyncObject)
      {
        return Instance == null ? "" : string.Join("\r\n", Instance.Lines);
      }
    }

    private void Append(string line)
    {
      Lines.Enqueue(line);
      // If MaxLineCount is zero or negative, the queue is emptied on every call and GetLog returns
      // "", but the file still gets every line.
      while (Lines.Count > MaxLineCount)
      {
        Lines.Dequeue();
      }
      // This write runs inside Log's lock, so an IO exception reaches Log's caller after the line
      // is already queued.
      File.AppendAllText(FileName, line + Environment.NewLine);
    }
  }
}
