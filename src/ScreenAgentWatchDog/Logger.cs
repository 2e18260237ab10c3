/*
 * Configures log4net once, in the static constructor, and offers one call for writing a message at
 * a chosen level. The log file path sits under a ScreenAgent folder in roaming application data.
 * It is stored as the global LogFile property before the XML configuration is loaded from the
 * assembly's .config file, and a failed setup is only printed to the console.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace ScreenAgentWatchDog
{
    public enum LogType
    {
        Unknown = 0,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }

    public class Logger
    {
        private static readonly string pathToLogFolder;
        private static readonly string pathToLogFile;
        private static readonly ILog log;

        public static string LogFolder { get { return pathToLogFolder; } }

        static Logger()
        {
            // Only the path is built here; the folder itself is created by the app's Main.
            pathToLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"ScreenAgent");
            pathToLogFile = Path.Combine(pathToLogFolder, "ScreenAgentWatchDog.log");
            log = LogManager.GetLogger(typeof(Logger));
            try
            {
                // Set before Configure so the configuration can read this property when it is
                // loaded.
                log4net.GlobalContext.Properties["LogFile"] = pathToLogFile;
                XmlConfigurator.Configure(new FileInfo(Assembly.GetExecutingAssembly().Location + ".config"));
            }
            catch (Exception e)
            {
                Console.WriteLine("error intitialize logger");
                Console.WriteLine(e.Message);
            }
        }

        public static void writeToLogFile(string msg, LogType typeOfLogging = LogType.Info)
        {
            switch (typeOfLogging)
            {
                case LogType.Debug:
                    log.Debug(msg);
                    break;
                case LogType.Info:
                    log.Info(msg);
                    break;
                case LogType.Warn:
                    log.Warn(msg);
                    break;
                case LogType.Error:
                    log.Error(msg);
                    break;
                case LogType.Fatal:
                    log.Fatal(msg);
                    break;
                // Unknown and any value outside the enum fall back to Info.
                default:
                    log.Info(msg);
                    break;
            }
        }      
    }
}
