/*
 * Wraps a log4net logger behind a lazily created shared instance and forwards messages to it by
 * level while logging is enabled. initFileLogger, or the public constructor, loads the log4net XML
 * configuration from the given file, watches the file for changes and picks the named logger. log
 * then routes each message by its LogLevel number. The public constructor chains to the private
 * one, which stores this, so it also replaces the shared instance.
 */
using log4net;
using log4net.Config;
using System.IO;

namespace DalvaTro.Logger
{
    public class FileLogger
    {
        private bool _enableLog = false;
        private ILog _infologger;

        private static FileLogger instance;

        public static FileLogger Instance
        {
            get
            {
                if (instance == null)
                    instance = new FileLogger();
                return instance;
            }
        }

        private FileLogger()
        {
            instance = this;
        }

        public void initFileLogger(string ConfigFilename, string LogPattern, bool EnableLog)
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigFilename));
            this._infologger = LogManager.GetLogger(LogPattern);
            this._enableLog = EnableLog;
        }

        public FileLogger(string ConfigFilename, string LogPattern, bool EnableLog) : this()
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigFilename));
            this._infologger = LogManager.GetLogger(LogPattern);
            this._enableLog = EnableLog;
        }

        /// <summary>
        /// Messages whose level is not Error, Info or Debug are ignored, as are all messages while
        /// logging is disabled.
        /// </summary>
        public void log(int log_level, string log)
        {
            if (!this._enableLog)
                return;

            if (log_level == (int)LogLevel.Info)
            {
                this._infologger.Info(log);
            }
            else if (log_level == (int)LogLevel.Debug)
            {
                this._infologger.Debug(log);
            }
            else if (log_level == (int)LogLevel.Error)
            {
                this._infologger.Error(log);
            }
        }

        public bool EnableLog
        {
            get
            {
                return _enableLog;
            }

            set
            {
                _enableLog = value;
            }
        }
    }
}
