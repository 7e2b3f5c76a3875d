/*
 * Opens the system's default mail client with a pre-filled report whose body is the current log,
 * by starting a mailto link through the shell.
 */
using System;
using System.Diagnostics;

namespace Base.General
{
  public class MailTransmitter
  {
    public static void PrepareReportMail(string toMail= "reports@mailer.example", string subject= "Imposter.Logfile")
    {
      string log = Logger.GetLog();
      // Percent is escaped first so the escapes added for &, # and line breaks are not escaped
      // again; these characters would otherwise break the mailto query.
      log = log.Replace("%", "%25").Replace("&", "%26").Replace("#", "%23").Replace("\r\n", "%0D%0A");
      string body = $"{LD.MailReportInfo} %0D%0A%0D%0A{log}";
      string mail = $"mailto:{toMail}?subject={subject}&body={body}";
      Process process = new()
      {
        StartInfo = new ProcessStartInfo()
        {
          FileName = mail,
          UseShellExecute = true,
          RedirectStandardOutput = false,
        }
      };
      process.Start();
      process.Dispose();
    }
  }
}
