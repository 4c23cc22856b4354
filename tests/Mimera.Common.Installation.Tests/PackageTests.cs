/*
 * Tests InstallationPackageFactory reading and writing the package descriptor file and merging
 * several descriptor datasets. It also covers hive splitting in RegistryCondition,
 * InstallationPackageData.Validate and the encrypted hash, which is signed with a test certificate
 * or is a plain SHA-256. NewPackage builds a package from fixed field values and sets its
 * EncryptedHash from them, so a field changed afterwards leaves the hash stale; tests use this to
 * check verification. One TestCertificates fixture is shared by the whole class, and every file
 * goes into a per-test temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Mimera.Common.Installation.DataSets;
using Mimera.Common.Installation.IntegrityCheck;
using Mimera.Common.Installation.SoftwareSpecific;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    public class PackageTests : IDisposable, IClassFixture<TestCertificates>
    {
        private readonly TempFolder mFolder = new TempFolder();
        private readonly TestCertificates mCertificates;

        public PackageTests(TestCertificates certificates)
        {
            mCertificates = certificates;
        }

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
            // A precondition on a file version and a registry install condition under
            // HKEY_LOCAL_MACHINE, to check that conditions survive the write and read.
            first.AddFileCondition(new FileCondition(ConditionTypes.InstallationPackageFileComparison.MoreThanOrEqual,
                ConditionTypes.InstallationPackageFileCondition.HasVersion, @"C:\x\a.dll", "1.0", "Version", "file", ConditionTypes.ConditionType.PreCondition, "pre"));
            first.AddRegistryCondition(new RegistryCondition(ConditionTypes.InstallationPackageRegistryComparison.Equal,
                ConditionTypes.InstallationPackageRegistryCondition.HasValue, @"HKEY_LOCAL_MACHINE\Software\X", "Name", "v", RegistryView.Registry64,
                "String", "reg", ConditionTypes.ConditionType.InstallCondition, "inst"));
            var second = NewPackage("Second", ConditionTypes.PackageType.Deprecated);
            string file = Path.Combine(mFolder.Path, "packages.cfg");
            // Read places PackageFileFullName in the descriptor's folder, and this empty file
            // makes that path exist for Validate.
            File.WriteAllText(Path.Combine(mFolder.Path, "First.msi"), "");

            InstallationPackageFactory.Write(file, new List<InstallationPackageData> { first, second });
            List<InstallationPackageData> read = InstallationPackageFactory.Read(file);

            Assert.Equal(2, read.Count);
            InstallationPackageData back = read[0];
            // The package file name is resolved against the descriptor's folder.
            Assert.Equal(Path.Combine(mFolder.Path, "First.msi"), back.PackageFileFullName);
            // Every written field comes back, including the null RTU version and the hash computed
            // before writing.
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
            // The hive prefix is split off on read, leaving only the subkey, and the registry view
            // survives.
            Assert.Equal(@"Software\X", registryCondition.KeyName);
            Assert.Equal(RegistryView.Registry64, registryCondition.RegistryView);
            // The deprecated second package had no conditions and reads back with none.
            Assert.Empty(read[1].GetFileConditions());

            Assert.True(back.Validate(out string message), message);
            Assert.True(read[1].Validate(out message), message);
        }

        private static FileCondition NewFileCondition(ConditionTypes.InstallationPackageFileComparison comparison = ConditionTypes.InstallationPackageFileComparison.Equal,
            ConditionTypes.InstallationPackageFileCondition condition = ConditionTypes.InstallationPackageFileCondition.Exist, string fileName = "a.dll",
            string valueToCompare = "true", string valueType = "Boolean", ConditionTypes.ConditionType conditionType = ConditionTypes.ConditionType.InstallCondition)
        {
            return new FileCondition(comparison, condition, fileName, valueToCompare, valueType, "", conditionType, "");
        }

        private static RegistryCondition NewRegistryCondition(ConditionTypes.InstallationPackageRegistryComparison comparison = ConditionTypes.InstallationPackageRegistryComparison.Equal,
            ConditionTypes.InstallationPackageRegistryCondition condition = ConditionTypes.InstallationPackageRegistryCondition.Exist, string keyName = @"HKEY_LOCAL_MACHINE\Software\X",
            string valueName = "V", string valueToCompare = "true", string valueType = "", ConditionTypes.ConditionType conditionType = ConditionTypes.ConditionType.InstallCondition)
        {
            return new RegistryCondition(comparison, condition, keyName, valueName, valueToCompare, RegistryView.Default, valueType, "", conditionType, "");
        }

        /// <summary>
        /// Checks the static Validate's result against expectValid and returns its message, which
        /// gathers every problem found, so a test can assert on several problems at once.
        /// </summary>
        private static string Validate(InstallationPackageData package, bool expectValid = false)
        {
            Assert.Equal(expectValid, InstallationPackageData.Validate(package, out string message));
            return message;
        }

        /// <summary>
        /// Writes one signed package per name into packages.cfg, each carrying the signer
        /// certificate and the root as an extra certificate given by issuer, PEM text and subject.
        /// </summary>
        private string WriteSignedPackages(params string[] names)
        {
            string file = Path.Combine(mFolder.Path, "packages.cfg");
            // The PFX carries the private key, so NewPackage signs the hash with it.
            var signer = new X509Certificate2(mCertificates.SignerPfx, TestCertificates.PfxPassword);
            var certificateInfo = new CertificateInfo(signer);
            certificateInfo.AddExtraCertificateInfo(mCertificates.Root.Issuer, File.ReadAllText(mCertificates.RootPem), mCertificates.Root.Subject);
            InstallationPackageFactory.Write(file, names.Select(name => NewPackage(name, certificateInfo: certificateInfo)).ToList());
            // Write leaves the caller's certificates usable.
            Assert.NotNull(certificateInfo.GetExtraCertificateInfos().Single().Certificate);
            return file;
        }

        [Fact]
        public void EveryPackageReadGetsTheCertificateAndWritesBack()
        {
            string file = WriteSignedPackages("First", "Second");

            List<InstallationPackageData> read = InstallationPackageFactory.Read(file);

            // Each package read gets the signer and the root back, not only the first.
            Assert.Equal(TestCertificates.SignerSubject, read[0].CertificateInfo.Certificate.Subject);
            Assert.Equal(TestCertificates.RootSubject, read[0].CertificateInfo.GetExtraCertificateInfos().Single().Certificate.Subject);
            Assert.Equal(TestCertificates.SignerSubject, read[1].CertificateInfo.Certificate.Subject);
            // The signature is verified with the certificate read from the file.
            Assert.True(read[1].VerifyEncryptedHash());
            // Packages that were read can be written again and read back complete.
            InstallationPackageFactory.Write(file, read);
            Assert.Equal(2, InstallationPackageFactory.Read(file).Count);
        }

        [Fact]
        public void AFailingPackageRowIsLoggedAndTheEarlierPackagesStayUsable()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);
            string file = WriteSignedPackages("First", "Second");
            // Removing the second package's name makes that row fail to read; the failure is
            // logged, and the first package is still returned with a valid hash.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<PackageName>Second</PackageName>", ""));

            InstallationPackageData first = InstallationPackageFactory.Read(file).Single();

            Assert.True(first.VerifyEncryptedHash());
            Assert.Contains(appender.GetEvents(), e => e.RenderedMessage.StartsWith("ERROR: Failed to read installation package. "));
        }

        [Fact]
        public void ReadFromAStreamPlacesPackagesUnderThePath()
        {
            string file = Path.Combine(mFolder.Path, "packages.cfg");
            InstallationPackageFactory.Write(file, new List<InstallationPackageData> { NewPackage("First") });

            using (FileStream stream = File.OpenRead(file))
            {
                // Reading from a stream uses the given path, not the file's folder, to build
                // PackageFileFullName.
                Assert.Equal(Path.Combine("/srv/packages", "First.msi"), InstallationPackageFactory.Read(stream, "/srv/packages").Single().PackageFileFullName);
            }
        }

        [Fact]
        public void MissingOrMalformedDescriptorGivesNoPackages()
        {
            Assert.Empty(InstallationPackageFactory.Read(Path.Combine(mFolder.Path, "missing.cfg")));
            // A missing file and unfinished XML both give an empty list instead of an exception.
            Assert.Empty(InstallationPackageFactory.Read(mFolder.File("bad.cfg", "<InstallationPackageInfo><InstallationPackage>")));
        }

        [Fact]
        public void MergeKeepsDuplicatesAndConditionsAndFillsDefaults()
        {
            var first = new InstallationPackageInfo();
            // A row with only a name, leaving the merge to fill the other columns with defaults.
            InstallationPackageInfo.InstallationPackageRow bare = first.InstallationPackage.NewInstallationPackageRow();
            bare.PackageName = "Same";
            first.InstallationPackage.AddInstallationPackageRow(bare);
            // The file condition is linked to the bare row, so it must follow that row into the
            // merged set.
            first.FileCondition.AddFileConditionRow(bare, "Equal", "Exist", "a.dll", "true", "Boolean", "", "PreCondition", "");
            var second = new InstallationPackageInfo();
            InstallationPackageInfo.InstallationPackageRow full = second.InstallationPackage.AddInstallationPackageRow("Same", "s.msi", "{P}", "2.5", "s.exe", "/i", "/x", "",
                "msiexec", 10, 20, true, "", "", "Equal", "1.0", "", true, true, "d", 30, "", "Application", "hash", "c", false, "{U}");
            second.RegistryCondition.AddRegistryConditionRow(full, "Equal", "HasValue", @"HKEY_USERS\X", "V", "1", "Registry32", "String", "", "InstallCondition", "");
            second.RegistryCondition.AddRegistryConditionRow(full, "Equal", "Exist", @"HKEY_USERS\Y", "V", "true", "Default", "", "", "InstallCondition", "");

            InstallationPackageInfo merged = InstallationPackageFactory.MergeInstallationPackageInfos(new List<InstallationPackageInfo> { first, second });

            // Rows with the same name are both kept, in list order.
            Assert.Equal(new[] { "Same", "Same" }, merged.InstallationPackage.Cast<InstallationPackageInfo.InstallationPackageRow>().Select(r => r.PackageName));
            InstallationPackageInfo.InstallationPackageRow defaults = merged.InstallationPackage[0];
            // The merge filled the defaults: WaitForWuProcesses true, RunAsGuiProcess false, wait
            // time 0 and an empty version.
            Assert.True(defaults.WaitForWuProcesses);
            Assert.False(defaults.RunAsGuiProcess);
            Assert.Equal(0, defaults.MaxInstallWaitTime);
            Assert.Equal("", defaults.Version);
            Assert.Equal("a.dll", defaults.GetFileConditionRows().Single().FileName);
            // Values set on a row are kept, so false here is not replaced by the true default.
            Assert.False(merged.InstallationPackage[1].WaitForWuProcesses);
            Assert.Equal(new[] { @"HKEY_USERS\X", @"HKEY_USERS\Y" }, merged.InstallationPackage[1].GetRegistryConditionRows().Select(r => r.KeyName));
            // Neither input had certificate rows, so the merged table is empty, and a null list
            // gives an empty dataset.
            Assert.Empty(merged.Certificate);
            Assert.Empty(InstallationPackageFactory.MergeInstallationPackageInfos(null).InstallationPackage);

            // A short version is read with its missing parts as 0.
            string file = Path.Combine(mFolder.Path, "merged.cfg");
            merged.WriteXml(file);
            // Index 1 is the full row, whose version was written as 2.5.
            Assert.Equal(new Version(2, 5, 0, 0), InstallationPackageFactory.Read(file)[1].Version);

            // Packages read without a version or a certificate write back.
            InstallationPackageFactory.Write(file, InstallationPackageFactory.Read(file));
            // The bare row's empty version is read as null and stays null after another write and
            // read.
            Assert.Null(InstallationPackageFactory.Read(file)[0].Version);
        }

        [Fact]
        public void RegistryConditionSplitsTheHiveFromTheKey()
        {
            // The hive name matches in any case; KeyName drops it, while KeyFullName keeps the
            // text as given.
            RegistryCondition full = NewRegistryCondition(keyName: @"hkey_current_user\Software\Foo");
            Assert.Equal(ConditionTypes.InstallationPackageRegistryTopRegistryKey.CurrentUser, full.TopRegistryKey);
            Assert.Equal(@"Software\Foo", full.KeyName);
            Assert.Equal(@"hkey_current_user\Software\Foo", full.KeyFullName);

            RegistryCondition shortHive = NewRegistryCondition(keyName: @"HKLM\Software");
            // An abbreviation like HKLM is not recognised as a hive, yet the first segment is
            // still cut off, leaving Software.
            Assert.Equal(ConditionTypes.InstallationPackageRegistryTopRegistryKey.Undefined, shortHive.TopRegistryKey);
            Assert.Equal("Software", shortHive.KeyName);

            RegistryCondition noKey = NewRegistryCondition(keyName: "HKEY_USERS");
            // With no backslash the hive stays Undefined and KeyName is empty.
            Assert.Equal(ConditionTypes.InstallationPackageRegistryTopRegistryKey.Undefined, noKey.TopRegistryKey);
            Assert.Equal("", noKey.KeyName);
        }

        [Fact]
        public void ValidateNeedsAPackageWithANameAndAValidHash()
        {
            // A null package, an empty name and an empty hash each produce their own message.
            Assert.Contains("InstallationPackageData = Null", Validate(null));
            Assert.Contains("PackageName is Null Or Empty", Validate(NewPackage("")));
            InstallationPackageData package = NewPackage("P", ConditionTypes.PackageType.Deprecated);
            package.EncryptedHash = "";
            Assert.Contains("Invalid Encrypted Hash in package: P", Validate(package));
        }

        [Fact]
        public void ValidateChecksRtuPackagesForVersionAndComparison()
        {
            // An RTU update with neither version nor comparison reports both problems in one
            // message, while an RTU patch with both set passes.
            string message = Validate(NewPackage("Rtu", ConditionTypes.PackageType.RtuUpdate));
            Assert.Contains("Rtu version is missing in package: Rtu", message);
            Assert.Contains("Unknown Rtu version comparison type in package: Rtu", message);
            Validate(NewPackage("Rtu", ConditionTypes.PackageType.RtuPatch, rtuVersion: new Version(3, 1),
                rtuComparison: ConditionTypes.InstallationPackageRtuVersionComparison.LessThan), true);
        }

        [Fact]
        public void ValidateRejectsAnUnknownPackageType()
        {
            // Unknown fails, and Rds, although a named type, is not accepted by Validate either.
            Assert.Contains("PackageType is unknown in package: U", Validate(NewPackage("U", ConditionTypes.PackageType.Unknown)));
            Assert.Contains("Unknown PackageType Rds in package: R", Validate(NewPackage("R", ConditionTypes.PackageType.Rds)));
        }

        [Fact]
        public void ValidateChecksInstallablePackagesForFileAndCodes()
        {
            // A Patch package is checked for an existing package file and for a non-empty product
            // key and upgrade code.
            InstallationPackageData package = NewPackage("P", ConditionTypes.PackageType.Patch, productKey: "", upgradeCode: "");
            package.PackageFileFullName = Path.Combine(mFolder.Path, "P.msi");
            string message = Validate(package);
            Assert.Contains("PackageFileFullName " + package.PackageFileFullName + " not found in package: P", message);
            Assert.Contains("ProductKey is Null Or Empty: P", message);
            Assert.Contains("UpgradeCode is Null Or Empty: P", message);

            package = NewPackage("P", ConditionTypes.PackageType.Patch);
            package.PackageFileFullName = mFolder.File("P.msi");
            // mFolder.File creates the file, so the same package with its codes set passes.
            Validate(package, true);
        }

        [Fact]
        public void ValidateChecksDeprecatedPackagesForUninstallArguments()
        {
            Assert.Contains("UninstallArguments is Null Or Empty: D", Validate(NewPackage("D", ConditionTypes.PackageType.Deprecated, uninstallArguments: "")));
        }

        [Fact]
        public void ValidateChecksRegistryConditions()
        {
            InstallationPackageData package = NewPackage("R", ConditionTypes.PackageType.Deprecated);
            package.AddRegistryCondition(NewRegistryCondition(comparison: ConditionTypes.InstallationPackageRegistryComparison.Unknown,
                condition: ConditionTypes.InstallationPackageRegistryCondition.Unknown, conditionType: ConditionTypes.ConditionType.Undefined));
            package.AddRegistryCondition(NewRegistryCondition(valueToCompare: "yes", keyName: "", valueName: "", valueType: "Text"));
            // The first condition has unknown comparison, condition and condition type; the second
            // has a non-boolean value for Exist, empty key and value names and an unrecognised
            // value type.
            string message = Validate(package);
            foreach (string expected in new[] { "RegistryCondition Comparison is Unknown: R", "RegistryCondition Condition is Unknown: R",
                "RegistryCondition ConditionType is Unknown: R", "RegistryCondition Condition is Exist, requires ValueToCompare to be a boolean: R",
                "RegistryCondition KeyName is Null Or Empty: R", "RegistryCondition KeyFullName is Null Or Empty: R",
                "RegistryCondition ValueName is Null Or Empty: R", "RegistryCondition ValueType has an invalid type Text in : R" })
            {
                Assert.Contains(expected, message);
            }

            package = NewPackage("R", ConditionTypes.PackageType.Deprecated);
            package.AddRegistryCondition(NewRegistryCondition());
            package.AddRegistryCondition(NewRegistryCondition(condition: ConditionTypes.InstallationPackageRegistryCondition.HasValue, valueToCompare: "any", valueType: "String"));
            // An Exist condition with true and no value type passes, and HasValue with String as
            // the type accepts any text as the value.
            Validate(package, true);
        }

        [Fact]
        public void ValidateChecksFileConditions()
        {
            InstallationPackageData package = NewPackage("F", ConditionTypes.PackageType.Deprecated);
            package.AddFileCondition(NewFileCondition(ConditionTypes.InstallationPackageFileComparison.Unknown, ConditionTypes.InstallationPackageFileCondition.Unknown,
                fileName: "", valueToCompare: "", valueType: "", conditionType: ConditionTypes.ConditionType.Undefined));
            package.AddFileCondition(NewFileCondition(valueType: "Text"));
            // An empty value type gives two messages, one for being empty and one for being
            // invalid, and the second condition's Text type is reported separately.
            string message = Validate(package);
            foreach (string expected in new[] { "FileCondition FileComparison is Unknown: F", "FileCondition Condition is Unknown: F",
                "FileCondition ConditionType is Unknown: F", "FileCondition ValueType is Null Or Empty: F", "FileCondition ValueType has an invalid type  in : F",
                "FileCondition ValueToCompare is Null Or Empty: F", "FileCondition FileName is Null Or Empty: F", "FileCondition ValueType has an invalid type Text in : F" })
            {
                Assert.Contains(expected, message);
            }

            package = NewPackage("F", ConditionTypes.PackageType.Deprecated);
            package.AddFileCondition(NewFileCondition());
            // The helper's defaults, Exist with true as Boolean on a.dll, make a valid file
            // condition.
            Validate(package, true);
        }

        [Fact]
        public void HashWithoutCertificateIsPlainSha256()
        {
            InstallationPackageData package = NewPackage("P", ConditionTypes.PackageType.Deprecated);
            // Each field is in brackets followed by a space: installer file, install arguments,
            // uninstall command, uninstall arguments, product key, upgrade code, old product keys,
            // package type and three boolean flags.
            string hashed = "[P-setup.exe] [/i /qn] [msiexec.exe] [/x] [{P}] [{U}] [{OLD1};{OLD2}] [Deprecated] [True] [True] [False] ";
            using (SHA256 sha256 = SHA256.Create())
            {
                // Without a certificate the hash is the Base64 of SHA-256 over the ASCII bytes of
                // that text.
                Assert.Equal(Convert.ToBase64String(sha256.ComputeHash(Encoding.ASCII.GetBytes(hashed))), package.EncryptedHash);
            }

            Assert.True(package.VerifyEncryptedHash());
            package.UninstallArguments = "/x /qn";
            // Changing a hashed field such as UninstallArguments makes verification fail.
            Assert.False(package.VerifyEncryptedHash());
        }

        [Fact]
        public void SignedHashIsVerifiedWithTheCertificateReadBack()
        {
            string file = Path.Combine(mFolder.Path, "signed.cfg");
            var signer = new X509Certificate2(mCertificates.SignerPfx, TestCertificates.PfxPassword);
            InstallationPackageData package = NewPackage("S", ConditionTypes.PackageType.Deprecated, new CertificateInfo(signer));
            // A certificate with a private key gives a different hash from the unsigned form.
            Assert.NotEqual(NewPackage("S", ConditionTypes.PackageType.Deprecated).EncryptedHash, package.EncryptedHash);
            InstallationPackageFactory.Write(file, new List<InstallationPackageData> { package });

            InstallationPackageData read = InstallationPackageFactory.Read(file).Single();

            // The certificate read back has no private key but still verifies the signature.
            Assert.False(read.CertificateInfo.Certificate.HasPrivateKey);
            Assert.True(read.VerifyEncryptedHash());
            Assert.True(read.Validate(out string message), message);
            read.ProductKey = "{OTHER}";
            // Changing ProductKey breaks the signature.
            Assert.False(read.VerifyEncryptedHash());

            read.ProductKey = "{P}";
            read.CertificateInfo = new CertificateInfo(mCertificates.Root.Issuer, File.ReadAllText(mCertificates.RootPem), mCertificates.Root.Subject);
            // With the key restored but the root certificate in place of the signer, verification
            // fails, so the result depends on which certificate the package carries.
            Assert.False(read.VerifyEncryptedHash());
        }
    }
}
