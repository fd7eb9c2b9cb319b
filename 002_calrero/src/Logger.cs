/*
 * Writes timestamped DEBUG lines, with any exception text, to a per-day file under the log
 * directory. All instances share one static writer and file name, and every write goes through
 * getTextWriter inside the lock, so the file switches when the local date changes.
 */
using System;
using System.IO;

namespace calrero
{
	//
	// This static object manages everything logging.  
	//
	public class Logger
	{
		/* Base directory for logging */
		static string _logPath = @"log\";
		/* Write to the log file when true, no logging when false */
		static bool LoggerOn = true;
		/* To make log threadsafe */
		static object _lock = new object();
		static TextWriter _textWriter;
		static string _logFilename;

		public Logger()
		{
			if (!Directory.Exists(_logPath))
			{
				Directory.CreateDirectory(_logPath);
			}	
			lock(_lock)
			{
				_textWriter = getTextWriter();
			}
		}

		public void Debug(string message)
		{
			logMessage("DEBUG", message);
		}

		public void Debug(string format, params object[] args)
		{
			logMessage("DEBUG", String.Format(format, args));
		}

		public void Debug(Exception e, string message)
		{
			logMessage("DEBUG", message, e);
		}

		private void logMessage(string severity, string message)
		{
			logMessage(severity, message, null);
		}

		private void logMessage(string severity, string message, Exception e)
		{
			lock(_lock)
			{
				// Fetched on every call rather than cached, so the first message after midnight
				// opens the new day's file.
				TextWriter textWriter = getTextWriter();
				textWriter.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, severity, message));
				if (e != null)
				{
					textWriter.WriteLine(e.ToString());
				}
				// Flushing each entry puts it on disk before the lock is released.
				textWriter.Flush();
			}
		}

		private TextWriter getTextWriter()
		{
			/* Roll over the log file at midnight */
			string currentFilename = getLogFilename();
			if (currentFilename != _logFilename)
			{
				if (_textWriter != null)
				{
					_textWriter.Close();
				}
				// Append mode keeps earlier entries when the same day's file is reopened.
				_textWriter = new StreamWriter(_logPath + currentFilename, true);		
				_logFilename = currentFilename;
			}
			return _textWriter;
		}

		private string getLogFilename()
		{
			return string.Format("{0:yyyy-MM-dd}.log", DateTime.Now);
		}
	}
}
