/*
 * Serializes every write through one static lock. On first use it creates the file; after that it
 * opens the file and seeks to the end to append. Each line is prefixed with the current local time
 * in the current culture's default format.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ValroTo
{
	/// <summary>
	/// Appends timestamped lines to ValroTo.log beside the executing assembly. Any failure is
	/// swallowed, so logging never throws to callers.
	/// </summary>
	public class Log
	{
		static Object lockObj = new Object();
		public static void Write2Log(string msg)
		{
			lock (lockObj)
			{
				try
				{
					DateTime t=DateTime.Now;
					msg = t.ToString() + " " + msg;
					string path = Process.GetCurrentProcess().MainModule.FileName;
					string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					// Joined with a backslash, so the path follows Windows conventions.
					string fileName = dir + "\\ValroTo.log";
					if (!File.Exists(fileName))
					{
						using (StreamWriter swLog = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write)))
						{
							swLog.WriteLine(msg);
						}
					}
					else
					{
						using (StreamWriter swLog = new StreamWriter(new FileStream(fileName, FileMode.Open, FileAccess.Write)))
						{
							// FileMode.Open starts writing at offset 0, so seeking to the end
							// first keeps earlier lines from being overwritten.
							swLog.BaseStream.Seek(0, SeekOrigin.End);
							swLog.WriteLine(msg);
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
