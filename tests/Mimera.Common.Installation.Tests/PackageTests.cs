using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Mimera.Common.Installation.IntegrityCheck;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class PackageTests : IDisposable
    {
        private readonly TempFolder mFolder = new TempFolder();

        public void Dispose()
        {
            mFolder.Dispose();
        }

        public static InstallationPackageData NewPackage(string name, ConditionTypes.PackageType packageType = ConditionTypes.PackageType.Application,
            CertificateInfo certificateInfo = null, string uninstallArguments = "/x", string productKey = "{P}", string upgradeCode = "{U}",
            Version rtuVersion = null, ConditionTypes.InstallationPackageRtuVersionComparison rtuComparison = ConditionTypes.InstallationPackageRtuVersionComparison.Unknown)
        {
            var package = new InstallationPackageData(name, name + ".msi", productKey, new Version(1, 2, 3, 4), name + "-setup.exe", "/i /qn",
                uninstallArguments, "{OLD1};{OLD2}", "msiexec.exe", 600, 300, true, "check.xml", "bin;lib", rtuComparison, rtuVersion,
                "Other", true, false, "A package", 900, "integrity.cfg", packageType, "", certificateInfo ?? new CertificateInfo("", "", ""),
                "abc123", false, upgradeCode);
            package.EncryptedHash = package.CalculateEncryptedHash();
            return package;
        }

        [Fact]
        public void WrittenPackagesReadBackAndValidate()
        {
            var first = NewPackage("First");
            first.AddFileCondition(new FileCondition(ConditionTypes.InstallationPackageFileComparison.MoreThanOrEqual,
                ConditionTypes.InstallationPackageFileCondition.HasVersion, @"C:\x\a.dll", "1.0", "Version", "file", ConditionTypes.ConditionType.PreCondition, "pre"));
            first.AddRegistryCondition(new RegistryCondition(ConditionTypes.InstallationPackageRegistryComparison.Equal,
                ConditionTypes.InstallationPackageRegistryCondition.HasValue, @"HKEY_LOCAL_MACHINE\Software\X", "Name", "v", RegistryView.Registry64,
                "String", "reg", ConditionTypes.ConditionType.InstallCondition, "inst"));
            var second = NewPackage("Second", ConditionTypes.PackageType.Deprecated);
            string file = Path.Combine(mFolder.Path, "packages.cfg");
            File.WriteAllText(Path.Combine(mFolder.Path, "First.msi"), "");

            InstallationPackageFactory.Write(file, new List<InstallationPackageData> { first, second });
            List<InstallationPackageData> read = InstallationPackageFactory.Read(file);

            Assert.Equal(2, read.Count);
            InstallationPackageData back = read[0];
            Assert.Equal(Path.Combine(mFolder.Path, "First.msi"), back.PackageFileFullName);
            Assert.Equal(new object[] { "First", "First.msi", "{P}", new Version(1, 2, 3, 4), "First-setup.exe", "/i /qn", "/x", "{OLD1};{OLD2}",
                    "msiexec.exe", 600, 300, true, "check.xml", "bin;lib", ConditionTypes.InstallationPackageRtuVersionComparison.Unknown, null,
                    "Other", true, false, "A package", 900, "integrity.cfg", ConditionTypes.PackageType.Application, first.EncryptedHash, "abc123", false, "{U}" },
                new object[] { back.PackageName, back.PackageFileName, back.ProductKey, back.Version, back.InstallerFileName, back.InstallArguments,
                    back.UninstallArguments, back.OldProductKeys, back.UninstallCommand, back.MaxInstallWaitTime, back.MaxUninstallWaitTime,
                    back.SupportDowngrade, back.IntegrityCheckFile, back.IntegrityCheckPaths, back.RtuVersionComparison, back.RtuVersionToCompare,
                    back.PackageDependencies, back.RunAsGuiProcess, back.RebootExpected, back.Description, back.MaxDownloadWaitTime,
                    back.PackageIntegrityCheckFileName, back.PackageType, back.EncryptedHash, back.CommitId, back.WaitForWuProcesses, back.UpgradeCode });
            FileCondition fileCondition = Assert.Single(back.GetFileConditions());
            Assert.Equal(@"C:\x\a.dll", fileCondition.FileName);
            Assert.Equal(ConditionTypes.ConditionType.PreCondition, fileCondition.ConditionType);
            RegistryCondition registryCondition = Assert.Single(back.GetRegistryConditions());
            Assert.Equal(@"Software\X", registryCondition.KeyName);
            Assert.Equal(RegistryView.Registry64, registryCondition.RegistryView);
            Assert.Empty(read[1].GetFileConditions());

            Assert.True(back.Validate(out string message), message);
            Assert.True(read[1].Validate(out message), message);
        }
    }
}
