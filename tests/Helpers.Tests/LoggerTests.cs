/*
 * Tests the logger factory's two ways of being configured, both resolved against the current
 * directory. A named config file that already exists is used as it is. A LoggerConfiguration
 * instead writes a log4net.config template with a rolling file under Logs. Log files are read only
 * after ReleaseResources closes the appenders.
 */
using CalvoTo.Advance.Helpers.Logger;

namespace Helpers.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void TheTemplateConfiguresARollingFileWithLevelsProcessAndTraceId()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var previous = Directory.GetCurrentDirectory();
            // The config file name and the generated log4net.config are relative, so the test
            // works inside its own temporary folder.
            Directory.SetCurrentDirectory(dir);
            try
            {
                var kept = Path.Combine(dir, "kept.config");
                File.WriteAllText(kept, $"<log4net><appender name=\"F\" type=\"log4net.Appender.FileAppender\"><file value=\"{dir}/kept.log\" />"
                    + "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%method %message%newline\" /></layout></appender>"
                    + "<root><level value=\"ALL\" /><appender-ref ref=\"F\" /></root></log4net>");
                LoggerFactory.SetLoggerConfiguration("Unit", "KeptComp", "kept.config");
                // The existing file is left untouched, not replaced by the template.
                Assert.StartsWith("<log4net><appender name=\"F\"", File.ReadAllText(kept));
                LoggerFactory.GetInstance<LoggerTests>().Info("located");
                Assert.Equal(Path.Combine(dir, "kept.log"), LoggerFactory.GetLogFileName());
                LoggerFactory.ReleaseResources();
                // The %method pattern resolves to the calling test method, so the line reads
                // "<method> located".
                Assert.Equal(nameof(TheTemplateConfiguresARollingFileWithLevelsProcessAndTraceId) + " located", File.ReadAllText(Path.Combine(dir, "kept.log")).Trim());

                LoggerFactory.SetLoggerConfiguration(new LoggerConfiguration { PlaceholderFileName = "Unit", PlaceholderComponentName = "Comp" });
                Assert.Contains("RollingFileAppender", File.ReadAllText(Path.Combine(dir, "log4net.config")));
                Assert.Equal("Comp", LoggerFactory.LogComponentName);

                var logger = LoggerFactory.GetInstance<LoggerTests>();
                logger.TraceID = "trace-42";
                logger.Debug("debug {0}", 1);
                logger.Error("failed", new InvalidOperationException("boom"));
                LoggerFactory.GetLogger(typeof(LoggerTests)).Warn("plain warning");

                var file = LoggerFactory.GetLogFileName();
                // The file name joins the placeholder file and component names: "Unit" and "Comp"
                // give Logs/Unit_Comp.log.
                Assert.EndsWith(Path.Combine("Logs", "Unit_Comp.log"), file);
                LoggerFactory.ReleaseResources();
                var lines = File.ReadAllLines(file);
                // Each template line carries the process id in brackets, the level and the trace
                // id set on the logger instance.
                Assert.Contains(lines, l => l.Contains($"[{Environment.ProcessId}]") && l.Contains("DEBUG [trace-42]") && l.EndsWith("debug 1"));
                Assert.Contains(lines, l => l.Contains("ERROR [trace-42]") && l.EndsWith("failed"));
                Assert.Contains(lines, l => l.Contains("boom"));
                Assert.Contains(lines, l => l.Contains("WARN ") && l.EndsWith("plain warning"));
            }
            finally
            {
                // Restored in finally, because the current directory is shared by the whole
                // process.
                Directory.SetCurrentDirectory(previous);
            }
        }
    }
}
