/*
 * Provides one shared log4net logger for the extensions, configured once from an XML file. Its
 * methods join their message parts with spaces and write them at info, debug or error level.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Calranex.Integration.Common
{
    /// <summary>
    /// The extensions' log, written through log4net as the log configuration file given to
    /// IntializeLogger sets it up. Without that file nothing is logged.
    /// </summary>
    public sealed class CIMCApplicationLogger
    {
        static readonly CIMCApplicationLogger instance = new CIMCApplicationLogger();
        readonly ILog log = LogManager.GetLogger(typeof(CIMCApplicationLogger));

        CIMCApplicationLogger()
        {
        }

        public static CIMCApplicationLogger Instance
        {
            get { return instance; }
        }

        public static void IntializeLogger(string configPath)
        {
            // A missing file leaves the repository unconfigured instead of throwing.
            if (File.Exists(configPath))
                XmlConfigurator.Configure(LogManager.GetRepository(typeof(CIMCApplicationLogger).Assembly), new FileInfo(configPath));
        }

        public void LogInfo(params string[] messages)
        {
            // With no arguments the joined message is an empty string. An argument list of "a" and
            // "b" logs "a b".
            log.Info(string.Join(" ", messages));
        }

        public void LogDebug(params string[] messages)
        {
            log.Debug(string.Join(" ", messages));
        }

        public void LogError(params string[] messages)
        {
            log.Error(string.Join(" ", messages));
        }

        public void LogError(string message, Exception exception)
        {
            // Passes the exception itself to log4net, so its details are written along with the
            // message.
            log.Error(message, exception);
        }
    }
}
