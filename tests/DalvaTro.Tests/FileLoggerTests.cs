/*
 * Checks that both file loggers, set up from the log4net config copied next to the tests, write to
 * Log/DalvaTro.log at levels 0 to 2 only after EnableLog is turned on. Each test tags its lines
 * with a fresh GUID and then reads the shared log file back.
 */
using System;
using System.IO;
using DalvaTro.Logger;
using Xunit;

namespace DalvaTro.Tests
{
    public class FileLoggerTests
    {
        private static readonly string Config = Path.Combine(AppContext.BaseDirectory, "ThirdPartyLib", "log4net.config");

        private static string ReadLog()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Log", "DalvaTro.log");
            // A missing file gives an empty string, so the Contains checks fail with a readable
            // message instead of throwing.
            if (!File.Exists(path))
                return "";
            // FileShare.ReadWrite lets the file be read while the logger may still have it open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Logs at every level while off, then while on, and checks what reached the shipped config's file.
        /// </summary>
        private static void AssertLogsLevels0To2OnlyWhileOn(string loggerName, Action<bool> enable, Action<int, string> log)
        {
            // Both tests write to the same file, so the GUID tag keeps lines from the other test
            // or from earlier runs from matching.
            string mark = Guid.NewGuid().ToString("N");
            log(1, mark + " while off");
            enable(true);
            log(0, mark + " error");
            log(1, mark + " info");
            log(2, mark + " debug");
            log(3, mark + " unknown level");

            string text = ReadLog();
            // The expected strings, including the two spaces after INFO, must match the layout in
            // the shipped config.
            Assert.Contains("ERROR " + loggerName + " - " + mark + " error", text);
            Assert.Contains("INFO  " + loggerName + " - " + mark + " info", text);
            Assert.Contains("DEBUG " + loggerName + " - " + mark + " debug", text);
            Assert.DoesNotContain(mark + " while off", text);
            Assert.DoesNotContain(mark + " unknown level", text);
        }

        [Fact]
        public void FileLoggerWritesThroughTheShippedConfigAtLevels0To2AndNothingWhileOff()
        {
            FileLogger logger = FileLogger.Instance;
            logger.initFileLogger(Config, "Device0", false);
            AssertLogsLevels0To2OnlyWhileOn("Device0", on => logger.EnableLog = on, logger.log);
        }

        [Fact]
        public void FileLogger2KeepsItsOwnLoggerForTheSecondDevice()
        {
            FileLogger2 logger = FileLogger2.Instance;
            logger.initFileLogger(Config, "Device1", false);
            AssertLogsLevels0To2OnlyWhileOn("Device1", on => logger.EnableLog = on, logger.log);
        }
    }
}
