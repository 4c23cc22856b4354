/*
 * Tests CertificateHandler on programs signed through the shared TestCertificates fixture, whose
 * root is absent from the machine store until a test trusts it. Each test compiles its own
 * unsigned program into a new temp folder, and Dispose removes the root again so that no test
 * starts with it trusted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// Files signed with osslsigncode by a certificate that the test root issued itself: Mono
    /// reads only the signer from a signed file, so a chain with an intermediate would lose it.
    /// </summary>
    public class CertificateTests : IDisposable, IClassFixture<TestCertificates>
    {
        private readonly TestCertificates mCertificates;
        private readonly TempFolder mFolder = new TempFolder();
        private readonly string mProgram;

        public CertificateTests(TestCertificates certificates)
        {
            mCertificates = certificates;
            mProgram = certificates.CompileProgram(Path.Combine(mFolder.Path, "unsigned.bin"));
        }

        public void Dispose()
        {
            mCertificates.TrustRoot(false);
            mFolder.Dispose();
        }

        [Fact]
        public void SignedFilesNeedTheRootThatIssuedTheirSigner()
        {
            Directory.CreateDirectory(Path.Combine(mFolder.Path, "sub"));
            // The upper-case extension in a subfolder checks that the search goes into subfolders
            // and matches ".exe" without regard to case.
            mCertificates.Sign(mProgram, Path.Combine(mFolder.Path, "sub", "Tool.EXE"));

            // With the third argument false no root is returned for the signed file; with true its
            // root's subject is, whether or not that root is trusted yet.
            Assert.Empty(CertificateHandler.GetRequiredRootCertificates(mFolder.Path, new[] { ".exe" }, false, out string messages));
            Assert.Equal("", messages);
            Assert.Equal(new[] { TestCertificates.RootSubject }, CertificateHandler.GetRequiredRootCertificates(mFolder.Path, new[] { ".exe" }, true, out messages));

            mCertificates.TrustRoot(true);
            Assert.Equal(new[] { TestCertificates.RootSubject }, CertificateHandler.GetRequiredRootCertificates(mFolder.Path, new[] { ".exe" }, true, out messages));
            Assert.Equal("", messages);
        }

        [Fact]
        public void UnsignedFilesAndMissingFoldersAreReported()
        {
            File.Copy(mProgram, Path.Combine(mFolder.Path, "plain.exe"));

            Assert.Empty(CertificateHandler.GetRequiredRootCertificates(mFolder.Path, new[] { ".exe" }, false, out string messages));
            Assert.Contains("ERROR: Failed to find certificates for file '" + Path.Combine(mFolder.Path, "plain.exe") + "'", messages);
            // A folder that does not exist gives an empty list and no message rather than an
            // error.
            Assert.Empty(CertificateHandler.GetRequiredRootCertificates(Path.Combine(mFolder.Path, "missing"), new[] { ".exe" }, true, out messages));
            Assert.Equal("", messages);
        }

        [Fact]
        public void AnAbsentRootIsNamedByTheIssuer()
        {
            using (var signer = new X509Certificate2(mCertificates.SignerPem))
            {
                // The root is not in the store here, so the chain fails and the root is named from
                // the signer's issuer, with both failures recorded in messages.
                List<string> roots = CertificateHandler.GetRequiredRootCertsFromSigningCerts(new X509Certificate2Collection(signer), null, out string messages);

                Assert.Equal(new[] { TestCertificates.RootSubject }, roots);
                Assert.Contains("Failed to verify certificate chain for certificate: " + TestCertificates.SignerSubject, messages);
                Assert.Contains("No root cert found for: " + TestCertificates.SignerSubject, messages);
            }
        }

        [Fact]
        public void MissingRootsAreThoseNotInTheMachineStore()
        {
            var required = new List<string> { TestCertificates.RootSubject, "CN=Nobody Trusts Me" };
            // The result keeps the input order and holds each subject not found in the machine's
            // trusted root store.
            Assert.Equal(required, CertificateHandler.GetMissingCertificatesInTrustedRoot(required));

            mCertificates.TrustRoot(true);
            Assert.Equal(new[] { "CN=Nobody Trusts Me" }, CertificateHandler.GetMissingCertificatesInTrustedRoot(required));
        }
    }
}
