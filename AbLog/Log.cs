/*
 * Configures log4net to write to a size-rolled file under the local application data, then passes
 * messages to it through one shared instance. Startup sets up the repository; Debug and Fatal
 * write through the logger named after this class.
 */
using System;
using System.IO;
using AbCommons.Models;
using AbLog.Enumerations;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace AbLog
{
    /// <summary>
    /// The program's log, written through log4net.
    /// </summary>
    public class Log
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(Log));

        public static Log Instance { get; } = new Log();

        /// <summary>
        /// Writes the log of this and every other log4net logger of the program into its folder in
        /// the local application data.
        /// </summary>
        public void Startup(AppInformation appInformation, AbLogLevel level)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            // log4net objects take effect only after ActivateOptions, once their properties are
            // set.
            layout.ActivateOptions();
            // The path is LocalApplicationData\CompanyName\AppName\AppName.log, so a null name
            // makes Path.Combine throw. When the file reaches 1MB it rolls over, keeping at most
            // three older files beside it.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    appInformation.CompanyName, appInformation.AppName, appInformation.AppName + ".log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "1MB",
                MaxSizeRollBackups = 3,
                Layout = layout
            };
            appender.ActivateOptions();
            var repository = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
            // Any value outside the enumeration maps to Off, the same as Off itself.
            repository.Root.Level = level switch
            {
                AbLogLevel.All => Level.All,
                AbLogLevel.Debug => Level.Debug,
                AbLogLevel.Info => Level.Info,
                AbLogLevel.Warn => Level.Warn,
                AbLogLevel.Error => Level.Error,
                AbLogLevel.Fatal => Level.Fatal,
                _ => Level.Off
            };
            // The appender goes on the root, so every logger of the repository inherits both it
            // and the level.
            BasicConfigurator.Configure(repository, appender);
        }

        public void Debug(string message)
        {
            _log.Debug(message);
        }

        public void Fatal(string message)
        {
            _log.Fatal(message);
        }
    }
}
