using System;
using System.IO;
using DalvaTro.Logger;
using Xunit;

namespace DalvaTro.Tests
{
    public class FileLoggerTests
    {
        private static string ReadLog()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Log", "DalvaTro.log");
            if (!File.Exists(path))
                return "";
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void WritesThroughTheShippedConfigAtLevels0To2AndNothingWhileOff()
        {
            string config = Path.Combine(AppContext.BaseDirectory, "ThirdPartyLib", "log4net.config");
            string mark = Guid.NewGuid().ToString("N");
            FileLogger logger = FileLogger.Instance;

            logger.initFileLogger(config, "Device0", false);
            logger.log(1, mark + " while off");
            logger.EnableLog = true;
            logger.log(0, mark + " error");
            logger.log(1, mark + " info");
            logger.log(2, mark + " debug");
            logger.log(3, mark + " unknown level");

            string log = ReadLog();
            Assert.Contains("ERROR Device0 - " + mark + " error", log);
            Assert.Contains("INFO  Device0 - " + mark + " info", log);
            Assert.Contains("DEBUG Device0 - " + mark + " debug", log);
            Assert.DoesNotContain(mark + " while off", log);
            Assert.DoesNotContain(mark + " unknown level", log);
        }
    }
}
