/*
 * Writes the current process ID into log4net pattern layout output.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System;
using System.IO;

namespace CalvoTo.Advance.Helpers.Logger.Converters
{
    public class ProcessIDPatternLayoutConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            // Read on each call; the logging event is not consulted.
            int processID = Environment.ProcessId;

            writer.Write(processID);
        }
    }
}
