// log4net reads this configuration when Log first asks for its logger, after SetConfiguration has
// set the LogsFolder and LogComponentName properties that the file name uses.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "Drarivel.Updates.Client.Logger.log4net.config")]
