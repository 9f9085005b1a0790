/*
 * Appends timestamped lines to one log file beside the running assembly, through a single static
 * method that any caller can use. Each call puts the current local time in front of the message.
 * It creates the file if it is missing, or otherwise opens it and seeks to its end, then writes
 * one line.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace TorvaRia
{
    class Log
    {
        private static Object lockObj = new Object();

        public static void Write2Log(String msg)
        {
            // The static lock serializes callers within this process, so two threads never
            // interleave lines or race to create or open the file.
            lock (lockObj)
            {
                // Any failure, such as a locked or read-only file, is swallowed so that logging
                // can never abort the caller; the message is then simply lost.
                try
                {
                    DateTime now = DateTime.Now;
                    msg = now.ToString() + " " + msg;

                    String sName = Process.GetCurrentProcess().MainModule.FileName;

                    // The log file sits beside the executing assembly and is always named
                    // TorvaRia.log.
                    String sTraceFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "TorvaRia" + ".log";
                    if (File.Exists(sTraceFile) == false)
                    {
                        FileStream fsTrace = new FileStream(sTraceFile, FileMode.Create, FileAccess.Write);
                        using (StreamWriter writter = new StreamWriter(fsTrace))
                        {
                            writter.WriteLine(msg);
                        }
                    }
                    else
                    {
                        FileStream fsTrace = new FileStream(sTraceFile, FileMode.Open, FileAccess.Write);
                        using (StreamWriter writter = new StreamWriter(fsTrace))
                        {
                            writter.BaseStream.Seek(0, SeekOrigin.End);
                            writter.WriteLine(msg);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
