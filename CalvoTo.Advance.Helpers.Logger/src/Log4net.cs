using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using log4net.Config;
using log4net.Core;
using System.Diagnostics;

namespace CalvoTo.Advance.Helpers.Logger
{
	/// <summary>
	/// Wraps a log4net ILog and passes its own type to log4net so its location info can find the
	/// frames above the wrapper.
	/// </summary>
	public class Log4net : ILogger
	{
		private log4net.ILog _logger = null;

		/// <summary>
		/// Get or Set the TraceID, in case of the exception is triggered will get an empty string
		/// </summary>
		public string TraceID
		{
			get
			{
				// Stays null when no TraceID has been set or the read throws.
				string val = null;

				try
				{
					// LogicalThreadContext follows the logical call flow, including across async
					// continuations, so the TraceID is not tied to one OS thread.
					object objVal = log4net.LogicalThreadContext.Properties["TraceID"];
					if (objVal != null)
					{
						val = objVal.ToString();
					}
				}
				catch (Exception)
				{
				}

				return val;
			}
			set
			{
				try
				{
					log4net.LogicalThreadContext.Properties["TraceID"] = value;
				}
				catch (Exception e)
				{
					// Warn is skipped when the Warn level is disabled, so this failure can go
					// unrecorded.
					Warn("Error setting the Trace ID", e);
				}
			}
		}


		/// <summary>
		/// Creates a logger instance for the class name specified
		/// </summary>
		/// <param name="className">name of the logger</param>
		public Log4net(string className)
		{
			_logger = LogManager.GetLogger(className);
		}

		public Log4net(Type type)
		{
			_logger = LogManager.GetLogger(type);
		}

		/// <summary>
		/// Alternative we can use an external file for handling the log configuration.
		/// </summary>
		/// <param name="fileName"></param>
		public static void ConfigureFromFile(string fileName)
		{
			// ConfigureAndWatch also reloads the configuration whenever the file changes.
			XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(fileName));
		}

		/// <summary>
		/// Trace has no early level check; filtering is left to Logger.Log.
		/// </summary>
		public void Trace(string message)
		{
			Log(log4net.Core.Level.Trace, message);
		}

		public void Trace(string message, Exception exception)
		{
			Log(log4net.Core.Level.Trace, message, exception);
		}

		public void Debug(string message)
		{
			// Checking the level first skips building the message when it would be dropped.
			if (!_logger.IsDebugEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Debug, message);
		}

		public void Debug(string format, params object[] args)
		{
			if (!_logger.IsDebugEnabled)
			{
				return;
			}
			StringBuilder sbMessage = new StringBuilder();
			// AppendFormat throws on a null format or when a placeholder index is at or beyond
			// args.Length.
			sbMessage.AppendFormat(format, args);
			Log(log4net.Core.Level.Debug, sbMessage.ToString());
		}

		public void Debug(string message, Exception exception)
		{
			if (!_logger.IsDebugEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Debug, message, exception);
		}

		public void Info(string message)
		{
			if (!_logger.IsInfoEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Info, message);
		}

		public void Info(string message, Exception exception)
		{
			if (!_logger.IsInfoEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Info, message, exception);
		}

		public void Warn(string message)
		{
			if (!_logger.IsWarnEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Warn, message);
		}

		public void Warn(string format, params object[] args)
		{
			if (!_logger.IsWarnEnabled)
			{
				return;
			}
			StringBuilder sbMessage = new StringBuilder();
			// A null provider formats with the current culture.
			sbMessage.AppendFormat(null, format, args);
			Log(log4net.Core.Level.Warn, sbMessage.ToString());
		}

		public void Warn(string message, Exception exception)
		{
			if (!_logger.IsWarnEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Warn, message, exception);
		}

		public void Error(string message)
		{
			if (!_logger.IsErrorEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Error, message);
		}

		public void Error(string message, Exception exception)
		{
			if (!_logger.IsErrorEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Error, message, exception);
		}

		public void Fatal(string message)
		{
			if (!_logger.IsFatalEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Fatal, message);
		}

		public void Fatal(string message, Exception exception)
		{
			if (!_logger.IsFatalEnabled)
			{
				return;
			}
			Log(log4net.Core.Level.Fatal, message, exception);
		}

		private void Log(Level level, string msg, Exception ex = null)
		{
			// log4net uses this type as the stack boundary when it resolves location info: the
			// wrapper's own type, so the frame above it is the logging method.
			_logger.Logger.Log(this.GetType(), level, msg, ex);
		}

		/// <summary>
		/// Out values default to the logger name for type and method, an empty file name and line
		/// -1 when nothing matches.
		/// </summary>
		private void GetLogCallsite(out string typeName, out string methodName, out int lineNumber, out string fileName)
		{
			typeName = methodName = _logger.Logger.Name;
			fileName = string.Empty;
			lineNumber = -1;
			if (typeName.Contains("::")) {
				// We already know where it was, use that!
				string[] s = typeName.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
				// "Foo::Bar" gives typeName "Foo" and methodName "Bar"; a name without a second
				// part falls through with the defaults.
				if (s != null && s.Length > 1) {
					typeName = s[0];
					methodName = s[1];
					return;
				}
			} else {
				// Grab the stack
				var stackMethod = new StackTrace(3, true);
				if (stackMethod != null && stackMethod.FrameCount > 0) {
					var frameCount = stackMethod.FrameCount;
					var i = 0;
					try {
						StackFrame frame = null;
						bool hit = false;
						// Takes the first frame whose declaring type's full name equals the logger
						// name; frames from the first three are skipped.
						while (i < frameCount && !hit && (frame = stackMethod.GetFrame(i)) != null) {
							var method = frame.GetMethod();
							if (method != null && method.DeclaringType != null &&
								method.DeclaringType.FullName == _logger.Logger.Name) {
								methodName = method.Name;
								lineNumber = frame.GetFileLineNumber();
								fileName = frame.GetFileName();
								hit = true;
							}
							++i;
						}
					} catch (Exception e) {
						Console.WriteLine(e.ToString());
					}
				}
			}
		}

		public static void ReleaseResources() {
			LogManager.Shutdown();  // We need to Flush & Close all appenders!
		}

	}
}
