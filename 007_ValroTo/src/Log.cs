/*
 * Appends each message, prefixed with the local date and time, as one line to ValroTo.log in the
 * executing assembly's folder. One static lock lets only one thread in the process write at a
 * time. Any exception while writing is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ValroTo
{
    /// <summary>
    /// Appends timestamped lines to ValroTo.log in the assembly's folder.
    /// </summary>
    public class Log
    {

        static readonly object lockObj = new object();

        public static void Write2Log(string msg)
        {
            // The lock keeps two threads in this process from opening and writing the log file at
            // the same moment.
            lock (lockObj)
            {
                try
                {

                    DateTime dt = DateTime.Now;
                    msg = dt.ToString() + " " + msg;


                    string filepath = Process.GetCurrentProcess().MainModule.FileName;

                    string sLogFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ValroTo.log";


                    // A missing file is created and given the first line. An existing file is
                    // opened for writing and its stream is moved to the end first, so earlier
                    // lines are kept.
                    if (!File.Exists(sLogFile))
                    {
                        using (StreamWriter bs = new StreamWriter(new FileStream(sLogFile, FileMode.Create, FileAccess.Write)))
                        {
                            bs.WriteLine(msg);
                        }
                        return;

                    }

                    using (StreamWriter bs = new StreamWriter(new FileStream(sLogFile, FileMode.Open, FileAccess.Write)))
                    {
                        bs.BaseStream.Seek(0, SeekOrigin.End);
                        bs.WriteLine(msg);
                    }
                    return;

                }
                catch (Exception)
                {
                    return;

                }
            }
        }


    }
}
