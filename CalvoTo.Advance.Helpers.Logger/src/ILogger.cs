using System;

namespace CalvoTo.Advance.Helpers.Logger
{
	/// <summary>
	/// Only Debug and Warn have format overloads, and their placeholders must match the args given
	/// or formatting throws.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Property to store de trace ID can help in the searching of logs for troubleshooting
		/// should be especified at the beggining of every method
		/// </summary>
        string TraceID { get; set; }

		#region typical implementation for calling methods
		void Trace(string message);
		void Trace(string message, Exception exception);
		void Debug(string message);
		void Debug(string format, params object[] args);
		void Debug(string message, Exception exception);
		void Info(string message);
		void Info(string message, Exception exception);
		void Warn(string message);
		void Warn(string format, params object[] args);
		void Warn(string message, Exception exception);
		void Error(string message);
		void Error(string message, Exception exception);
		void Fatal(string message);
		void Fatal(string message, Exception exception);
		#endregion
	}
}
