/*
 * Writes each logging event's TraceID property into log4net pattern layout output.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System.IO;

namespace CalvoTo.Advance.Helpers.Logger.Converters
{
    public class TraceIDPatternLayoutConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            string traceID = null;

            object objVal = loggingEvent.GetProperties()["TraceID"];
            if(objVal != null)
            {
                traceID = objVal.ToString();
            }

            // TextWriter writes nothing for a null string, so a missing ID leaves an empty field.
            writer.Write(traceID);
        }
    }
}
