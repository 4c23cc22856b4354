/*
 * Builds a certificate chain that lasts only for one test run by running openssl in order. First
 * it makes a self-signed root, then a signer key and request, then the signer certificate issued
 * by that root, then a PKCS#12 bundle. All these files live in one temp folder, and Root loads the
 * root PEM so it can be used with a certificate store. CompileProgram and Sign run mcs and
 * osslsigncode through the same Run helper, which throws on any nonzero exit code. Dispose removes
 * the root from the store before it deletes the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Mimera.Common.Installation.Tests
{
    /// <summary>
    /// A test root and a code signing certificate issued by it, made with openssl for this test run
    /// only, and Authenticode signing with osslsigncode. Mono reads the signer only from a signed
    /// file, so the signer is issued by the root itself, with no intermediate.
    /// </summary>
    public sealed class TestCertificates : IDisposable
    {
        public const string RootSubject = "CN=Mimera Test Root";
        public const string SignerSubject = "CN=Mimera Test Signer";
        public const string PfxPassword = "test";
        private readonly TempFolder mFolder = new TempFolder();

        public TestCertificates()
        {
            RootPem = Path.Combine(mFolder.Path, "root.pem");
            SignerPem = Path.Combine(mFolder.Path, "signer.pem");
            SignerKey = Path.Combine(mFolder.Path, "signer.key");
            SignerPfx = Path.Combine(mFolder.Path, "signer.pfx");
            string rootKey = Path.Combine(mFolder.Path, "root.key");
            string request = Path.Combine(mFolder.Path, "signer.csr");
            // These settings make the signer a non-CA certificate that can only make digital
            // signatures and sign code. The x509 -req step applies them through -extfile because
            // the request itself carries no extensions.
            string extensions = mFolder.File("signer.ext", "basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature\nextendedKeyUsage=codeSigning\n");
            // The root is self-signed and valid for 3650 days, about ten years. It is marked as a
            // critical CA with certificate and CRL signing usage, so it can anchor the chain.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{rootKey}\" -out \"{RootPem}\" -days 3650 -subj \"/{RootSubject}\" " +
                "-addext \"basicConstraints=critical,CA:TRUE\" -addext \"keyUsage=critical,keyCertSign,cRLSign\"");
            Run("openssl", $"req -newkey rsa:2048 -nodes -keyout \"{SignerKey}\" -out \"{request}\" -subj \"/{SignerSubject}\"");
            Run("openssl", $"x509 -req -in \"{request}\" -CA \"{RootPem}\" -CAkey \"{rootKey}\" -CAcreateserial -out \"{SignerPem}\" -days 3650 -extfile \"{extensions}\"");
            // Mono reads only the legacy PKCS#12 encryption.
            Run("openssl", $"pkcs12 -export -in \"{SignerPem}\" -inkey \"{SignerKey}\" -out \"{SignerPfx}\" -passout pass:{PfxPassword} " +
                "-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            Root = new X509Certificate2(RootPem);
        }

        public string RootPem { get; }
        public string SignerPem { get; }
        public string SignerKey { get; }
        public string SignerPfx { get; }
        public X509Certificate2 Root { get; }

        /// <summary>
        /// Writes a small .NET program that prints one line and exits 0.
        /// </summary>
        public string CompileProgram(string exeFile)
        {
            // A GUID file name keeps repeated calls from overwriting each other's source files in
            // the shared folder.
            string source = mFolder.File(Guid.NewGuid().ToString("N") + ".cs",
                "class P { static int Main() { System.Console.WriteLine(\"signed program ran\"); return 0; } }");
            Run("mcs", $"-out:\"{exeFile}\" \"{source}\"");
            return exeFile;
        }

        public string Sign(string inputFile, string signedFile)
        {
            // Signing uses the PEM certificate and key. The method returns signedFile, so a call
            // can take CompileProgram's result directly, as the test does.
            Run("osslsigncode", $"sign -certs \"{SignerPem}\" -key \"{SignerKey}\" -in \"{inputFile}\" -out \"{signedFile}\"");
            return signedFile;
        }

        public void TrustRoot(bool trust)
        {
            // Adding the root to the LocalMachine Root store trusts it for the whole machine.
            // Dispose passes false so that the trust does not outlast the test.
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                if (trust)
                {
                    store.Add(Root);
                }
                else
                {
                    store.Remove(Root);
                }
            }
        }

        public void Dispose()
        {
            TrustRoot(false);
            Root.Dispose();
            mFolder.Dispose();
        }

        private static void Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // Both redirected streams are read to the end before WaitForExit. The error text
                // is kept for the exception message when the exit code is nonzero.
                string error = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " " + arguments + " failed: " + error);
                }
            }
        }
    }
}
