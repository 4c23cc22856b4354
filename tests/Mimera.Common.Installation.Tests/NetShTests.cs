/*
 * Tests NetSh where netsh.exe cannot run. Arguments with spaces in a URL or hash, or with quotes
 * in a URL or user, are refused and logged before any process starts. Arguments that pass the
 * check reach the point of running netsh.exe: queries then return empty and changes return false,
 * with netsh.exe named in the library log.
 */
using System;
using System.IO;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// netsh.exe is not in Mono's system folder, so only the refusals and the did-not-run paths
    /// run here.
    /// </summary>
    public class NetShTests : IDisposable
    {
        private readonly TempFolder mLogFolder = new TempFolder();
        private readonly NetSh mNetSh = new NetSh();

        public NetShTests()
        {
            // Points the static library log at this test's folder, so LogText reads only this
            // test's messages.
            LogFile.LogDirectory = mLogFolder.Path;
            LogFile.SetLogFileName("library.log");
        }

        public void Dispose()
        {
            mLogFolder.Dispose();
        }

        private string LogText()
        {
            return File.ReadAllText(Path.Combine(mLogFolder.Path, "library.log"));
        }

        [Fact]
        public void UnsafeArgumentsAreRefusedBeforeAnythingRuns()
        {
            Assert.False(mNetSh.AddUrlBinding("http://+:80/a b/", "User"));
            Assert.False(mNetSh.AddUrlBinding("http://+:80/a/", "Us\"er"));
            Assert.False(mNetSh.RemoveUrlBinding("http://+:80/\"a/"));
            Assert.False(mNetSh.AddCertificateBinding(443, "AB CD", "{app}"));

            string log = LogText();
            // Each refusal logs one ERROR line with the rejected values, and no netsh.exe line
            // appears because nothing was started.
            Assert.Contains("ERROR: Invalid URL binding or user: http://+:80/a b/ User", log);
            Assert.Contains("ERROR: Invalid URL binding: http://+:80/\"a/", log);
            Assert.Contains("ERROR: Invalid certificate hash or application id: AB CD {app}", log);
            Assert.DoesNotContain("netsh.exe", log);
        }

        [Fact]
        public void WithoutNetshNothingIsFoundOrChanged()
        {
            Assert.Empty(mNetSh.FindUrlReservations("http://+:80/"));
            Assert.Equal("", mNetSh.FindCertificateBinding(443));
            // A user name containing spaces passes the check, so this call gets as far as running
            // netsh.exe and fails there.
            Assert.False(mNetSh.AddUrlBinding("http://+:80/a/", "NT AUTHORITY\\NETWORK SERVICE"));
            Assert.False(mNetSh.RemoveUrlBinding("http://+:80/a/"));
            Assert.False(mNetSh.AddCertificateBinding(443, "ABCD", "{app}"));
            Assert.False(mNetSh.RemoveCertificateBinding(443));
            Assert.Contains("netsh.exe", LogText());
        }
    }
}
