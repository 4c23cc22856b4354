using System;
using System.IO;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class MsiHandlerTests : IDisposable
    {
        private readonly MsiHandler mHandler = new MsiHandler("{TEST-" + Guid.NewGuid().ToString("N") + "}", "1.0.0", "CA_DATA_LOADED", "LOGGING", "ProductName", "MsiLogFileLocation");

        public void Dispose()
        {
            mHandler.DeleteTempInstallationFolder(out _);
        }

        [Fact]
        public void SideFileKeepsCustomActionData()
        {
            string file = mHandler.GetMsiCustomActionDataFileName();
            string value = null;

            Assert.False(mHandler.GetPropertyFromFile("INSTALLDIR", ref value, file));
            Assert.True(mHandler.WritePropertyToFile("INSTALLDIR", "/opt/a", file));
            Assert.True(mHandler.WritePropertyToFile("OTHER", "b", file));
            Assert.True(mHandler.WritePropertyToFile("INSTALLDIR", "/opt/c", file));
            Assert.True(mHandler.GetPropertyFromFile("INSTALLDIR", ref value, file));
            Assert.Equal("/opt/c", value);
            Assert.True(mHandler.GetPropertyFromFile("OTHER", ref value, file));
            Assert.Equal("b", value);

            Assert.True(mHandler.DeleteMsiPropertyFile(file));
            Assert.False(File.Exists(file));
            Assert.False(mHandler.GetPropertyFromFile("OTHER", ref value, file));
        }
    }
}
