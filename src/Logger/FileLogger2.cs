/*
 * Has the same behaviour as FileLogger, but in a separate class with its own lazily created shared
 * instance, logger and enable flag. It can therefore use a different named logger and be switched
 * on or off independently. Setup through initFileLogger or the public constructor loads the
 * log4net XML file, watches it for changes and selects the named logger. Because the public
 * constructor chains to the private one, it also replaces this class's shared instance.
 */
using log4net;
using log4net.Config;
using System.IO;

namespace DalvaTro.Logger
{
    public class FileLogger2
    {
        private bool _enableLog = false;
        private ILog _infologger;

        private static FileLogger2 instance;

        public static FileLogger2 Instance
        {
            get
            {
                if (instance == null)
                    instance = new FileLogger2();
                return instance;
            }
        }

        private FileLogger2()
        {
            instance = this;
        }

        public void initFileLogger(string ConfigFilename, string LogPattern, bool EnableLog)
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(ConfigFilename));
            this._infologger = LogManager.GetLogger(LogPattern);
            this._enableLog = EnableLog;
        }

        public FileLogger2(string ConfigFilename, string LogPattern, bool EnableLog) : this()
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
