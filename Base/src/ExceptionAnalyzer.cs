using System;
using System.Net.Sockets;
using System.Text;

namespace Base
{
  public class AnalyzeResult
  {
    public string Text;
    public bool IsSocketError;
    /// <summary>
    /// The SocketException's code, e.g. 10060 time-out, 10061 refused, 10054 reset; 0 if none.
    /// </summary>
    public int SocketErrorCode;
  }

  public class ExceptionAnalyzer
  {
    /// <summary>
    /// Describes the exception and its inner ones, and finds a SocketException among them.
    /// </summary>
    public static AnalyzeResult Analyze(Exception ex)
    {
      AnalyzeResult result = new AnalyzeResult();
      StringBuilder text = new StringBuilder();
      for (Exception e = ex; e != null; e = e.InnerException)
      {
        text.AppendLine($"{e.GetType().FullName}: {e.Message}");
        text.AppendLine(e.StackTrace);
        if (e is SocketException socketException && !result.IsSocketError)
        {
          result.IsSocketError = true;
          result.SocketErrorCode = (int)socketException.SocketErrorCode;
        }
      }
      result.Text = text.ToString();
      return result;
    }
  }
}
