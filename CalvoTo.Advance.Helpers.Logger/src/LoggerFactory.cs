/*
 * Creates ILogger wrappers over log4net and configures log4net globally from an XML file.
 * SetLoggerConfiguration stores the component name, log file name and logs folder as global
 * context properties, writes an embedded template when the file is missing, then loads and watches
 * that file. GetLogFileName searches the root appenders for a file path and caches it until the
 * next reconfiguration.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System.IO;
using System;
using System.Linq;
using System.Reflection;

namespace CalvoTo.Advance.Helpers.Logger
{
   public static class LoggerFactory
    {
        /// <summary>
        /// Must match the embedded resource name; otherwise the stream is null and the StreamReader
        /// constructor throws.
        /// </summary>
        private static string TemplateConfigurationPath = "CalvoTo.Advance.Helpers.Logger.Default.log4net.config";
        /// <summary>
        /// Cached after the first non-null lookup until SetLoggerConfiguration applies another
        /// configuration.
        /// </summary>
        private static string currentLogFile = null;

        /// <summary>
        /// Serialises configuration changes so one call's properties, file creation and reload do
        /// not interleave with another's.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// Relative, so it resolves against the current directory.
        /// </summary>
        private static string DefaultConfigurationFileName = "log4net.config";
        /// <summary>
        /// The LogsDirectory property always gets this value; callers cannot change it.
        /// </summary>
        private static string DefaultLogsFolder = "Logs";

        /// <summary>
        /// useful to check and validate the logger configuration file, only informative!
        /// </summary>
        public static string LogComponentName
        {
            get
            {
                // Null until SetLoggerConfiguration runs, or if it was given a null component
                // name.
                object logComponentName = log4net.GlobalContext.Properties["LogComponentName"];
                return logComponentName?.ToString();
            }
        }

        /// <summary>
        /// Allows the user to get the current log file, based on the configuration file
        /// </summary>
        /// <returns></returns>
        public static string GetLogFileName()
        {
            // A null result is not cached, so the search repeats on every call until a file
            // appender is found.
            if (currentLogFile == null)
            {
                // Only appenders attached directly to the root logger are searched.
                Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
                var appenders = hierarchy.Root.Appenders;
                var fileAppender = LookForAppenderOfType<FileAppender>(appenders);
                if (fileAppender != null)
                {
                    // we got the file appender
                    currentLogFile = fileAppender.File;
                }
                else
                {
                    // One level of nesting is checked: a file appender wrapped by a buffering
                    // forwarder at the root.
                    var bufferAppender = LookForAppenderOfType<BufferingForwardingAppender>(appenders);
                    if (bufferAppender != null)
                    {
                        // Check inner appenders
                        fileAppender = LookForAppenderOfType<FileAppender>(bufferAppender.Appenders);
                        currentLogFile = fileAppender?.File;
                    }
                }
            }
            return currentLogFile;
        }

        private static TAppender LookForAppenderOfType<TAppender>(AppenderCollection appenders) where TAppender: IAppender
        {
            if (appenders != null)
            {
                // Subclasses match too, so a RollingFileAppender counts as a FileAppender; the
                // first match wins.
                return (TAppender)appenders.ToArray().Where(x => typeof(TAppender).IsAssignableFrom(x.GetType())).FirstOrDefault();
            }

            return default(TAppender);
        }

        public static ILogger GetLogger(System.Type classType) => new Log4net(classType);

        [Obsolete("Please don't use this constructor, will be deprecated soon, use the one with the TYPE")]
        public static ILogger GetLogger(string className) => new Log4net(className);

        public static ILogger GetInstance<T>() => new Log4net(typeof(T));

        public static ILogger GetInstance(Type type) => new Log4net(type);

        public static void SetLoggerConfiguration(LoggerConfiguration configuration)
        {
            SetLoggerConfiguration(configuration.PlaceholderFileName, configuration.PlaceholderComponentName, configuration.ConfigurationFilePath);
        }

        public static void SetLoggerConfiguration(string logFileName, string logComponentName, string configurationFilePath)
        {
            // Null or empty falls back to log4net.config in the current directory.
            if (string.IsNullOrEmpty(configurationFilePath))
            {
                configurationFilePath = DefaultConfigurationFileName;
            }

            lock (lockObj)
            {
                // Set before loading so they already exist when log4net reads the configuration.
                log4net.GlobalContext.Properties["LogsDirectory"] = DefaultLogsFolder;
                log4net.GlobalContext.Properties["LogComponentName"] = logComponentName;
                log4net.GlobalContext.Properties["LogFileName"] = logFileName;

                // An existing file is never overwritten.
                if (!File.Exists(configurationFilePath))
                {
                    // If defualt file not exist, load template configuration
                    CreateLogConfigFile(configurationFilePath);
                }

                // ConfigureAndWatch also reloads the file whenever it changes on disk.
                ConfigureFromFile(configurationFilePath);
                // Forces the next GetLogFileName call to read the newly configured appenders.
                currentLogFile = null;
            }
        }

        public static void ReleaseResources() {
            Log4net.ReleaseResources();
        }

        private static void ConfigureFromFile(string fileName)
        {
            Log4net.ConfigureFromFile(fileName);
        }

        private static void CreateLogConfigFile(string configurationFilePath)
        {
            var templateConfigFileContent = LoadTemplateConfigurationContent();

            // Path.Combine returns an absolute configurationFilePath unchanged, so only relative
            // paths land in the current directory.
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), configurationFilePath), templateConfigFileContent);
        }

        private static string LoadTemplateConfigurationContent()
        {
            string content = string.Empty;
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(TemplateConfigurationPath))
            using (StreamReader reader = new StreamReader(stream))
            {
                content = reader.ReadToEnd();
            }

            return content;
        }



    }
}
