/*
 * Logs one message for every LogType value and checks that each one appears as its own line in the
 * shared log file. The line's level is the type name in upper case, except Unknown, which is
 * written at INFO.
 */
using System;
using System.IO;
using ScreenAgentWatchDog;
using Xunit;

namespace ScreenAgentWatchDog.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesEachTypeAtItsLevelAndUnknownAtInfo()
        {
            // The log folder follows the per-user application data folder, which must exist
            // before Logger is first touched.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            foreach (LogType type in Enum.GetValues<LogType>())
            {
                Logger.writeToLogFile($"message {type}", type);
            }

            string log = File.ReadAllText(Path.Combine(Logger.LogFolder, "ScreenAgentWatchDog.log"));
            foreach (LogType type in Enum.GetValues<LogType>())
            {
                string level = type == LogType.Unknown ? "INFO" : type.ToString().ToUpperInvariant();
                // The leading space and trailing newline pin the level and message to a whole
                // line, not just a substring.
                Assert.Contains($" {level} message {type}{Environment.NewLine}", log);
            }
        }
    }
}
