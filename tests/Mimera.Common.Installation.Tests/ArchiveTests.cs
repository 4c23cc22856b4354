/*
 * Tests InstallationPackageFactory.ExtractUifFile on zip archives built in a temporary folder:
 * extraction beside the archive or into a named folder, whether the archive is deleted afterwards,
 * and the exact message for each input that stops extraction.
 */
using System;
using System.IO;
using System.IO.Compression;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class ArchiveTests : IDisposable
    {
        private readonly TempFolder mFolder = new TempFolder();

        public void Dispose()
        {
            mFolder.Dispose();
        }

        /// <summary>
        /// Builds a new archive called name in the temp folder, from a content folder holding one
        /// top-level file and one file in a subfolder.
        /// </summary>
        private string NewArchive(string name)
        {
            string content = Path.Combine(mFolder.Path, "content-" + name);
            Directory.CreateDirectory(Path.Combine(content, "sub"));
            File.WriteAllText(Path.Combine(content, "setup.cfg"), "top");
            File.WriteAllText(Path.Combine(content, "sub", "package.msi"), "inner");
            string archive = Path.Combine(mFolder.Path, name);
            // CreateFromDirectory stores entries relative to the content folder, so the archive
            // holds setup.cfg and sub/package.msi without the content folder's own name.
            ZipFile.CreateFromDirectory(content, archive);
            return archive;
        }

        [Fact]
        public void ExtractsBesideTheArchiveAndKeepsIt()
        {
            string archive = NewArchive("update.uif");
            // A stale setup.cfg already beside the archive checks that extraction overwrites files
            // of the same name.
            File.WriteAllText(Path.Combine(mFolder.Path, "setup.cfg"), "old");

            Assert.True(InstallationPackageFactory.ExtractUifFile(archive, false, out string error), error);

            Assert.Equal("top", File.ReadAllText(Path.Combine(mFolder.Path, "setup.cfg")));
            Assert.Equal("inner", File.ReadAllText(Path.Combine(mFolder.Path, "sub", "package.msi")));
            Assert.True(File.Exists(archive));
        }

        [Fact]
        public void ExtractsIntoANamedFolderAndDeletesTheArchiveWhenAsked()
        {
            string archive = NewArchive("update.uif");
            string target = Path.Combine(mFolder.Path, "new", "target");

            // Neither the target nor its parent exists yet, so the call must create the whole
            // folder path.
            Assert.True(InstallationPackageFactory.ExtractUifFile(archive, target, true, out string error), error);

            Assert.Equal("inner", File.ReadAllText(Path.Combine(target, "sub", "package.msi")));
            Assert.False(File.Exists(archive));
        }

        [Fact]
        public void ReportsWhatStopsTheExtraction()
        {
            string missing = Path.Combine(mFolder.Path, "missing.uif");
            // Deletion is asked for in the failing calls below, yet each must leave its archive in
            // place, as the final asserts check.
            Assert.False(InstallationPackageFactory.ExtractUifFile(missing, true, out string error));
            Assert.Equal("File not found: " + missing, error);
            Assert.False(InstallationPackageFactory.ExtractUifFile("", mFolder.Path, true, out error));
            Assert.Equal("File not found, File name is null or empty", error);

            string archive = NewArchive("update.uif");
            Assert.False(InstallationPackageFactory.ExtractUifFile(archive, "", true, out error));
            Assert.Equal("Directory not found, Directory name is null or empty", error);
            // Even root can write no file into /proc.
            Assert.False(InstallationPackageFactory.ExtractUifFile(archive, "/proc", true, out error));
            Assert.Equal("User has no write permissions in directory: /proc", error);

            string broken = mFolder.File("broken.uif", "not a zip");
            Assert.False(InstallationPackageFactory.ExtractUifFile(broken, true, out error));
            // Only the prefix with the file name is checked; the text after the comma is left
            // open.
            Assert.StartsWith("Error occurred when unzipping " + broken + ", ", error);
            Assert.True(File.Exists(broken));
            Assert.True(File.Exists(archive));
        }
    }
}
