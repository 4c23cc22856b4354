/*
 * Tests LogFile's file output, its password filter and its method-name lookup, plus the log4net
 * loggers that InstallationPackageFactory writes to. LogFile's directory and file name are static
 * settings, so a test sets them before writing. A relative name is placed under LogDirectory, and
 * a full path is used as given.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class LogTests : IDisposable
    {
        private readonly TempFolder mFolder = new TempFolder();

        public void Dispose()
        {
            mFolder.Dispose();
        }

        [Fact]
        public void LogFileAppendsToTheNamedFileInTheLogDirectory()
        {
            // The logs subfolder is not created here, so the first Out call must create it.
            LogFile.LogDirectory = Path.Combine(mFolder.Path, "logs");
            LogFile.SetLogFileName("setup.log");
            LogFile.Out("first");
            // Each Out call adds one line ending in a space and the message; this call, with its
            // extra arguments, keeps the password text unmasked.
            LogFile.Out("Password=kept as given", 1, false);

            string[] lines = File.ReadAllLines(Path.Combine(mFolder.Path, "logs", "setup.log"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" first", lines[0]);
            Assert.EndsWith(" Password=kept as given", lines[1]);

            string fullPath = Path.Combine(mFolder.Path, "other.log");
            LogFile.SetLogFileName(fullPath);
            LogFile.Out("elsewhere");
            Assert.Contains("elsewhere", File.ReadAllText(fullPath));
        }

        [Fact]
        public void ApplyLogFilterHidesPasswordValues()
        {
            // Text that follows a password key, matched in any case, up to the next separator is
            // replaced by six asterisks; text with no such key comes back unchanged.
            Assert.Equal("User=a; DbPassword=******; Port=1", LogFile.ApplyLogFilter("User=a; DbPassword=s3cret; Port=1"));
            Assert.Equal("PASSWORD: ******", LogFile.ApplyLogFilter("PASSWORD: hunter2"));
            Assert.Equal("no secrets here", LogFile.ApplyLogFilter("no secrets here"));
        }

        [Fact]
        public void GetTheMethodNameSkipsIgnoredNames()
        {
            Assert.Equal(nameof(GetTheMethodNameSkipsIgnoredNames), Outer());
        }

        private static string Outer()
        {
            // Registering Outer as ignored makes GetTheMethodName skip it and report its caller,
            // the test method.
            LogFile.AddIgnoreMethodName(nameof(Outer));
            return LogFile.GetTheMethodName(1);
        }

        [Fact]
        public void PackageLoggersReachLog4Net()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);

            // Reading a missing file logs an error under the factory's type-named logger instead
            // of throwing.
            InstallationPackageFactory.Read(Path.Combine(mFolder.Path, "missing.cfg"));

            Assert.Contains(appender.GetEvents(), e => e.LoggerName == typeof(InstallationPackageFactory).FullName
                && e.RenderedMessage.StartsWith("ERROR: Failed to read installation packages file: "));
        }
    }
}
