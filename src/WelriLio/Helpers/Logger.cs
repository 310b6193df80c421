using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Welrilio.Helpers
{
	/// <summary>
	/// Writes messages to one file per tag. Writes are serialized by a single lock and any failure
	/// is swallowed.
	/// </summary>
	public class Logger
	{
		public static Logger Instance = new Logger();
		/// <summary>
		/// Defines the _logPath
		/// </summary>
		private static string _logPath = null;
		private static readonly object _lock = new object();

		private Logger()
		{
		}

		/// <summary>
		/// These are read from settings on every call, while the folder is resolved only once.
		/// </summary>
		private static bool IsLogEnabled => Config.Instance.GetValueFromConfig("MrLogIsEnabled", true);
		private static bool IsVerbosEnabled => Config.Instance.GetValueFromConfig("MrVerboseIsEnabled", false);
		private static string FormattedStringTemplate => Config.Instance.GetValueFromConfig("MrLogFormattedString", "@@Tag[@@Type - @@Date @@Time]:@@Msg\r\n");
		private static string logPath
		{
			get
			{
				// The first thread to ask fixes the folder; two threads arriving together both
				// compute the same value.
				if (_logPath == null)
				{
					var logRootPath = Config.Instance.GetValueFromConfig("MrLogRootPath", AppDomain.CurrentDomain.BaseDirectory);
					//Check if App_Data exsits
					var tempLogPath = Path.Combine(logRootPath, "App_Data");
					// Logs go to <root>/App_Data/logs when App_Data exists, otherwise to
					// <root>/logs.
					if (!Directory.Exists(tempLogPath))
					{
						tempLogPath = logRootPath;
					}
					//Check if Logs
					tempLogPath = Path.Combine(tempLogPath, "logs");
					if (!Directory.Exists(tempLogPath))
					{
						Directory.CreateDirectory(tempLogPath);
					}
					_logPath = tempLogPath;
				}
				return _logPath;
			}
		}

		public static class EnvHelper
		{
			public static string GetEnvProcessName()
			{
				string name = "ProcessName";
				string procName = name;
				try
				{
					procName = Process.GetCurrentProcess().ProcessName;
					// Under IIS the process name is the host process, so the application domain's
					// name, which holds the site's id and path, is used to tell sites apart.
					if (procName == "w3wp" || procName == "iisexpress")
					{
						procName = AppDomain.CurrentDomain.FriendlyName;

					}
					//Another approach for entry assmbly
					if (string.IsNullOrWhiteSpace(procName))
					{
						procName = Assembly.GetEntryAssembly()?.GetName().Name ?? name;
					}

				}
				catch (Exception)
				{
					//ignore all errors
				}

				return procName;
			}
		}

		/// <summary>
		/// Will Log info Message, to the INFO.log.
		/// </summary>
		/// <param name="message">The message<see cref="string"/>.</param>
		/// <param name="Tag">The tag is the preferred log file name<see cref="string"/>.</param>
		public void Info(string message, string Tag="")
		{
			Log(message, Tag, "info");
		}
		/// <summary>
		/// Will Log warn Message, to the INFO.log.
		/// </summary>
		/// <param name="message">The message<see cref="string"/>.</param>
		/// <param name="Tag">The tag is the preferred log file name<see cref="string"/>.</param>
		public void Warn(string message, string Tag ="")
		{
			Log(message, Tag, "warning");
		}

		/// <summary>
		/// Will Log Error Message, to the ERROR.log.
		/// </summary>
		/// <param name="message">The message<see cref="string"/>.</param>
		/// <param name="Tag">The tag is the preferred log file name<see cref="string"/>.</param>
		public void Error(string message, string Tag="")
		{
			Log(message, Tag, "error");
		}

		/// <summary>
		/// Collects the message, the first inner exception message and the stack trace into a
		/// single entry. The type is written as "Error", not "error".
		/// </summary>
		public void Error(Exception ex, string Tag="")
		{
			string errorMessage = ex.Message;
			if (ex.InnerException != null)
			{
				errorMessage += "\r\n========Inner Excption======\r\n";
				errorMessage += ex.InnerException.Message;
				errorMessage += "\r\n============================\r\n";
			}

			if (!string.IsNullOrWhiteSpace(ex.StackTrace))
			{
				errorMessage += "\r\n========Stack Trace=========\r\n";
				errorMessage += ex.StackTrace;
				errorMessage += "\r\n============================\r\n";
			}
			errorMessage += "\r\n----------------------------\r\n";

			Log(errorMessage, Tag, "Error");
		}


		public void Verbose(string message, string Tag)
		{
			if (IsVerbosEnabled)
			{
				Log(message, Tag, "verbose");
			}
		}

		private void Log(string message, string Tag, string LogType)
		{
			if (!IsLogEnabled)
			{
				return;
			}

			var filePath = GetLogPath(ref Tag);
			var formattedMessage = FormatMessage(message, Tag, LogType);

			try
			{
				lock (_lock)
				{
					// The lock covers only this process; other processes writing to the same file
					// can still collide.
					File.AppendAllText(filePath, formattedMessage, System.Text.Encoding.UTF8);
				}
			}
			catch (Exception) //Catch to prevent app crash
			{
			}
		}

		/// <summary>
		/// Will Format Log Message
		/// </summary>
		/// <param name="message">The message<see cref="string"/>.</param>
		/// <param name="tag">The tag<see cref="string"/>.</param>
		/// <param name="type">The type<see cref="string"/>.</param>
		/// <returns></returns>
		private static string FormatMessage(string message, string tag, string type)
		{
			// The replacements run in order on the template, so a tag containing "@@Type" would be
			// replaced again further down.
			return FormattedStringTemplate.Replace("@@Tag", tag)
					.Replace("@@Type", type)
					.Replace("@@Date", DateTime.Now.ToShortDateString())
					.Replace("@@Time", DateTime.Now.ToShortTimeString())
					.Replace("@@Msg", message);

		}

		/// <summary>
		/// Will Ensure Log Folder exsits and return full path of file, it will generate the log path according to tag, and if tag is null or empty it will create new folder according to the process name and id and save it.
		/// </summary>
		/// <param name="Tag">The tag is the preferred log file name<see cref="string"/>.</param>
		/// <returns></returns>
		static string GetLogPath(ref string Tag)
		{
			if (string.IsNullOrWhiteSpace(Tag))
			{
				// With an empty tag, the default file is named by process name and id, e.g.
				// "app_1234", so each run writes a new file.
				Tag = $"{EnvHelper.GetEnvProcessName()}_{Process.GetCurrentProcess().Id}";
			}
			// Anything other than a letter, digit, underscore or hyphen becomes "_", which keeps
			// the tag from forming a path.
			Tag = Regex.Replace(Tag, @"[^\w\-]", "_");
			return Path.Combine(logPath, Tag + ".log");
		}
	}
}
