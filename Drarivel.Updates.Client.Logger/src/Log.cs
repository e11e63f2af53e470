/*
 * Static wrapper over log4net that routes all logging through one shared logger. SetConfiguration
 * stores a component name and logs folder in log4net's global context, where configuration and
 * layouts can read them. Each level method calls Initialize before logging, so the logger is
 * created on first use and no separate setup call is needed for it.
 */
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Util;

namespace Drarivel.Updates.Client.Logger
{
    public class Log
    {
        private static ILog log;

        public static void SetConfiguration(string componentName, string logsFolder)
        {
            // GlobalContext properties are process-wide and visible to every logger and thread.
            GlobalContext.Properties["LogComponentName"] = componentName;
            GlobalContext.Properties["LogsFolder"] = logsFolder;
        }

        public static void Info(string format, params object[] parameters)
        {
            Initialize();
            log.InfoFormat(format, parameters);
        }

        private static void Initialize()
        {
            if (log == null)
            {
                // The name comes from the declaring type, Log, so every message shares one logger
                // name.
                log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            }
        }

        public static void Error(string format, params object[] parameters)
        {
            Initialize();
            log.ErrorFormat(format, parameters);
        }

        public static void Error(System.Exception exception, string format, params object[] parameters)
        {
            Initialize();
            // The message is formatted before the call because log4net's Error(object, Exception)
            // overload takes no format arguments.
            log.Error(string.Format(format, parameters), exception);
        }

        public static void Warn(string format, params object[] parameters)
        {
            Initialize();
            log.WarnFormat(format, parameters);
        }

        public static void Warn(System.Exception exception, string format, params object[] parameters)
        {
            Initialize();
            log.Warn(string.Format(format, parameters), exception);
        }

        public static void Fatal(string format, params object[] parameters)
        {
            Initialize();
            log.FatalFormat(format, parameters);
        }

        public static void Debug(string format, params object[] parameters)
        {
            Initialize();
            log.DebugFormat(format, parameters);
        }
    }
}
