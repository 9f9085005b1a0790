using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ValroTo
{
  /// <summary>
  /// Define a class to write into a log file
  /// </summary>
  public class Log
  {
    private static Object lockObj = new Object();
    /// <summary>
    /// Every failure is swallowed, so logging can never stop a signing run; a message that cannot
    /// be written is simply lost.
    /// </summary>
    public static void Write2Log(string msg)
    {
      // The lock serialises writers only inside this process; other processes writing the same
      // file are not covered.
      lock (lockObj)
      {
        try
        {
          DateTime time = DateTime.Now;
          msg = time.ToString() + " " + msg;
          string exeName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
          string logPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ValroTo.log";
          if (!File.Exists(logPath))
          {
            using (StreamWriter w1 = new StreamWriter(new FileStream(logPath, System.IO.FileMode.Create, System.IO.FileAccess.Write)))
            {
              w1.WriteLine(msg);
            }
          }
          else
          {
            // Open with Write starts at offset zero, so without the seek below each entry would
            // overwrite the start of the file.
            using (StreamWriter w = new StreamWriter(new FileStream(logPath, System.IO.FileMode.Open, System.IO.FileAccess.Write)))
            {
              w.BaseStream.Seek(0, SeekOrigin.End);
              w.WriteLine(msg);
            }
          }
        }
        catch (Exception )
        {
          return;
        }
      }
    }
  }
}
