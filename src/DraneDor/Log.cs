using System;
using System.IO;
using System.Threading;

namespace DraneDor
{
	public class Log
	{
		static StreamWriter log = null;
		static bool log_on = false;
		static int log_level = 1;
		
		/// <summary>
		/// The log file is opened once in append mode. If opening fails, log stays null and every
		/// WriteLine call does nothing.
		/// </summary>
		static Log()
		{
			try
			{
				log = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Rander\outlook.log", true);
			}
			catch 
			{
				
			}
		}
		/// <summary>
		/// Writes only when logging is switched on and level is at or below log_level. With the
		/// default level of 1, a level 2 message is dropped.
		/// </summary>
		public static void WriteLine(string line, int level = 1)
		{
			if (log != null && log_on && level <= log_level)
			{
				lock (log)
				{
					log.Write(DateTime.Now + "  thread[" + Thread.CurrentThread.ManagedThreadId + "]  ");
					log.WriteLine(line);
					// The writer is flushed after every line so that entries survive a crash of the
					// host.
					log.Flush();
				}
			}
		}
		
		/// <summary>
		/// Switch the output from log file ON
		/// </summary>
		public static void On()
		{
			log_on = true;
		}
		
		/// <summary>
		/// Switch the output from log file OFF
		/// </summary>
		public static void Off()
		{
			log_on = false;
		}
		
		/// <summary>
		/// Set the logging level
		/// </summary>
		public static void SetLogLevel(int level)
		{
			// Zero and negative values are ignored, so the level is always at least 1.
			if (level > 0)
				log_level = level;
		}
	}
}
