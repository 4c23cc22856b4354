/*
 * Tests call DeploymentHandler's registering methods on a temp folder and judge them only by the
 * lines written to a log file in a second temp folder. xUnit makes a new instance for each test,
 * so the constructor points LogFile at that test's own folder and Dispose deletes both folders.
 * The M-Link tests copy M-Link9.exe from the stubs folder, and the process-pictures test creates
 * empty DLL files. The signing test builds and signs a program with TestCertificates and trusts
 * its root only before the last call.
 */
using System;
using System.IO;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// DeploymentHandler starts M-Link9.exe and regsvr32.exe, here the stand-ins in stubs/, which
    /// the README's test command puts on the PATH.
    /// </summary>
    public class RegisteringTests : IDisposable
    {
        /// <summary>
        /// The folder is found by climbing five levels from the test assembly's output directory,
        /// so this path depends on the build output staying that deep.
        /// </summary>
        private static readonly string StubsFolder =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
        private readonly TempFolder mFolder = new TempFolder();
        private readonly TempFolder mLogFolder = new TempFolder();

        public RegisteringTests()
        {
            // LogFile is set through static members, so each test sets the directory and file name
            // again before DeploymentHandler writes anything.
            LogFile.LogDirectory = mLogFolder.Path;
            LogFile.SetLogFileName("library.log");
        }

        public void Dispose()
        {
            mFolder.Dispose();
            mLogFolder.Dispose();
        }

        /// <summary>
        /// This returns empty text when nothing was logged, so the DoesNotContain checks still run
        /// when no log file exists.
        /// </summary>
        private string LogText()
        {
            string file = Path.Combine(mLogFolder.Path, "library.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void MLinkRegistersAndUnregisters()
        {
            string mLink = Path.Combine(mFolder.Path, "M-Link9.exe");
            File.Copy(Path.Combine(StubsFolder, "M-Link9.exe"), mLink);

            DeploymentHandler.HandleMLinkRegistering(mFolder.Path, true, false);
            DeploymentHandler.HandleMLinkRegistering(mFolder.Path, false, false);

            string log = LogText();
            Assert.Contains("Run command: " + mLink + " /regserver", log);
            Assert.Contains("Output: M-Link9: register " + mLink, log);
            Assert.Contains("Output: M-Link9: unregister " + mLink, log);
            Assert.Contains("Exit code: 0 from " + mLink, log);
        }

        [Fact]
        public void MLinkMissingFolderOrFileIsOnlyLogged()
        {
            // The first call names a folder that does not exist, and the second names a folder
            // without M-Link9.exe. Neither call may start a process, which the absent "Run
            // command" line shows.
            string missing = Path.Combine(mFolder.Path, "missing");
            DeploymentHandler.HandleMLinkRegistering(missing, true, false);
            DeploymentHandler.HandleMLinkRegistering(mFolder.Path, true, false);

            string log = LogText();
            Assert.Contains("ERROR: Could not find folder: " + missing, log);
            Assert.Contains("ERROR: Could not find file: " + Path.Combine(mFolder.Path, "M-Link9.exe"), log);
            Assert.DoesNotContain("Run command", log);
        }

        [Fact]
        public void ProcessPicturesRegisterAndUnregisterThePresentFiles()
        {
            // TagBrowser.dll is not created, so the handler must log an error for it and still
            // register the two files that are present.
            string genClient = mFolder.File("GenClient.dll");
            string login = mFolder.File("LoginActiveX.dll");

            DeploymentHandler.HandleProcessPicturesRegistering(mFolder.Path, true, false);
            string log = LogText();
            Assert.Contains("Run command: regsvr32.exe /s \"" + genClient + "\"", log);
            Assert.Contains("Output: regsvr32: register " + genClient, log);
            Assert.Contains("Output: regsvr32: register " + login, log);
            Assert.Contains("ERROR: File does not exists: " + Path.Combine(mFolder.Path, "TagBrowser.dll"), log);

            DeploymentHandler.HandleProcessPicturesRegistering(mFolder.Path, false, false);
            log = LogText();
            // The two spaces after -u are part of the expected command text, so the assertion has
            // to match them exactly.
            Assert.Contains("Run command: regsvr32.exe -u  /s \"" + login + "\"", log);
            Assert.Contains("Output: regsvr32: unregister " + login, log);
        }

        [Fact]
        public void OnlyProgramsSignedUnderATrustedRootStartWhenChecked()
        {
            string mLink = Path.Combine(mFolder.Path, "M-Link9.exe");
            File.Copy(Path.Combine(StubsFolder, "M-Link9.exe"), mLink);
            // A true third argument turns on the signature check, so the copied unsigned
            // executable must be logged as not started and must print nothing.
            DeploymentHandler.HandleMLinkRegistering(mFolder.Path, true, true);
            Assert.Contains("not started: " + mLink, LogText());
            Assert.DoesNotContain("Output:", LogText());

            using (var certificates = new TestCertificates())
            {
                File.Delete(mLink);
                certificates.Sign(certificates.CompileProgram(Path.Combine(mFolder.Path, "program.exe")), mLink);

                DeploymentHandler.HandleMLinkRegistering(mFolder.Path, true, true);
                // Here the program is signed, but its root is not yet trusted, so it must still
                // not run. Its output appears only after TrustRoot(true).
                Assert.DoesNotContain("Output: signed program ran", LogText());

                certificates.TrustRoot(true);
                DeploymentHandler.HandleMLinkRegistering(mFolder.Path, true, true);
                Assert.Contains("Output: signed program ran", LogText());
            }
        }
    }
}
