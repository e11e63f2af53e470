namespace CalvoTo.Advance.Helpers.Logger
{
   /// <summary>
   /// Holds the arguments for LoggerFactory.SetLoggerConfiguration; an empty path falls back to
   /// log4net.config.
   /// </summary>
   public class LoggerConfiguration
    {
        public string PlaceholderFileName { get; set; }
        public string PlaceholderComponentName { get; set; }

        /// <summary>
        /// Configuration file name, especified in project's root folder, default is: log4net.config
        /// </summary>
        public string ConfigurationFilePath { get; set; }
    }
}
