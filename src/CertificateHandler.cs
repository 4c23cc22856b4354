/*
 * Works out which trusted root certificates are needed to verify signed files, reports which of
 * them are missing from the local machine root store, and grants a user rights on a certificate's
 * private key. GetRequiredRootCertificates reads each matching file's signing certificate and its
 * embedded certificates, then passes them to GetRequiredRootCertsFromSigningCerts, which builds a
 * chain and picks a root subject from it. Those subjects are the kind of input
 * GetMissingCertificatesInTrustedRoot compares against the store. SetAccessToPrivateKey finds the
 * CNG key behind a certificate and edits the ACL of its key file, located by FindKeyLocation, or
 * else edits the key's security descriptor property. Most failures are logged or returned as
 * message text rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// Contains methods for certificate handling.
    /// </summary>
    public static class CertificateHandler
    {

        /// <summary>
        /// Security information flag selecting the discretionary access control list of a security descriptor.
        /// </summary>
        private const CngPropertyOptions DaclSecurityInformation = (CngPropertyOptions)4;

        /// <summary>
        /// Returns the directory that holds a file named keyFileName, searching the machine key
        /// folder first and then each subdirectory of the roaming user's Crypto\RSA folder; the
        /// first match wins and an empty string means not found.
        /// </summary>
        private static string FindKeyLocation(string keyFileName)
        {

            // An empty result makes SetAccessToPrivateKey fall back to the security descriptor
            // route.
            if (string.IsNullOrEmpty(keyFileName))
            {
                LogFile.Out("No certificate key file specified.");
                return string.Empty;
            }

            try
            {
                string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string machineKeysPath = Path.Combine(commonApplicationData, "Microsoft", "Crypto", "RSA", "MachineKeys");
                // The name is used as a GetFiles search pattern, so it is matched as a pattern
                // rather than as a literal name; a missing folder throws and ends the whole
                // search.
                if (Directory.GetFiles(machineKeysPath, keyFileName).Length > 0) { return machineKeysPath; }

                string unusualKeyLocationsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Crypto", "RSA");
                string[] unusualKeyLocations = Directory.GetDirectories(unusualKeyLocationsDir);
                if (unusualKeyLocations.Length > 0)
                {
                    foreach (string path in unusualKeyLocations)
                    {
                        if (Directory.GetFiles(path, keyFileName).Length > 0) { return path; }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any IO or access exception stops the search here, so later folders are not tried
                // and the result is empty.
                LogFile.Out("Failed to find certificate key file location: " + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks if certificates are available in LocalMachine-Root certificate store.
        /// </summary>
        /// <param name="requiredRootCertificates">Cert subjects to check.</param>
        /// <returns>Returns list of subjects of certificates which are missing from root cert store.</returns>
        public static List<string> GetMissingCertificatesInTrustedRoot(List<string> requiredRootCertificates)
        {

            List<string> missingCertificates = new List<string>();

            // If opening the store throws, the exception is swallowed and the list holds only the
            // subjects added before the failure, which is empty when Open itself fails.
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {

                try
                {

                    store.Open(OpenFlags.ReadOnly);

                    // Subjects must match exactly as strings, for example "CN=Root, O=X" does not
                    // match "CN=Root,O=X"; a subject given twice in the input is reported twice.
                    foreach (var root in requiredRootCertificates) { if (!store.Certificates.Cast<X509Certificate2>().Any(x => x.Subject == root)) { missingCertificates.Add(root); } }

                }
                catch { }

                store.Close();

            }

            return missingCertificates;
        }

        /// <summary>
        /// Checks all files with given extensions under given path and returns a list of trusted root certificates required to verify the files.
        /// </summary>
        /// <param name="path">Path to directory.</param>
        /// <param name="extensions">File extensions to check.</param>
        /// <param name="recursive">Recursive searching of subdirectories included.</param>
        /// <param name="messages">Error messages if operation failed.</param>
        /// <returns>Subjects of the required root certificates.</returns>
        public static List<string> GetRequiredRootCertificates(string path, string[] extensions, bool recursive, out string messages)
        {

            messages = string.Empty;
            StringBuilder errorMessages = new StringBuilder();

            // Holds thumbprints of signing certificates already handled, so each distinct signer
            // is examined once across all files; shared by the parallel workers under a lock.
            List<string> examinedCerts = new List<string>();
            List<string> examinedRootCerts = new List<string>();

            // A missing directory yields an empty list and empty messages rather than an error.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) { return examinedRootCerts; }

            try
            {

                SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

                // The extension is lowercased and includes the dot, so entries must look like
                // ".dll"; "DLL" or "dll" would match nothing.
                Parallel.ForEach(Directory.EnumerateFiles(path, "*.*", searchOption).Where(f => extensions.Contains(Path.GetExtension(f).ToLower())), @file =>
                {

                    try
                    {

                        // A file whose signature cannot be read makes this throw, and the catch
                        // below records it as a per-file error without stopping the other files.
                        using (X509Certificate cert = X509Certificate.CreateFromSignedFile(@file))
                        {

                            if (cert == null) { return; }

                            X509Certificate2Collection intermediateCerts = new X509Certificate2Collection();
                            // Loads the certificates carried in the file's signature so the chain
                            // builder can use them as intermediates, even when they are not
                            // installed.
                            intermediateCerts.Import(@file);

                            // The X509Certificate2 form supplies the thumbprint used for
                            // de-duplication and is what the chain builder accepts.
                            using (X509Certificate2 signingCert = new X509Certificate2(cert))
                            {

                                // skip, if required certificate already examined
                                lock (examinedCerts) { if (examinedCerts.Contains(signingCert.Thumbprint)) { return; } else { examinedCerts.Add(signingCert.Thumbprint); } }

                                List<string> requiredCerts = GetRequiredRootCertsFromSigningCerts(new X509Certificate2Collection(signingCert), intermediateCerts, out string certMessages);
                                if (!string.IsNullOrEmpty(certMessages)) { lock (errorMessages) { errorMessages.Append(certMessages); } }

                                // Merges without duplicates; the order of the result depends on
                                // thread scheduling, not on file order.
                                lock (examinedRootCerts) { foreach (var certificate in requiredCerts) { if (!examinedRootCerts.Contains(certificate)) { examinedRootCerts.Add(certificate); } } }

                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        lock (errorMessages) { errorMessages.AppendLine("ERROR: Failed to find certificates for file '" + @file + "': " + ex.Message); }
                    }

                });

            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-file handler, such as enumeration failures
                // surfacing from Parallel.ForEach.
                errorMessages.AppendLine("Failed to find certificates for files in '" + path + "': " + ex.Message);
            }

            messages = errorMessages.ToString();
            return examinedRootCerts;
        }

        /// <summary>
        /// Detects root certificates based on certificate chain.
        /// </summary>
        /// <param name="signingCerts">List of signing certificates.</param>
        /// <param name="intermediateCerts">List of intermediate certificates.</param>
        /// <param name="messages">Error messages if operation failed.</param>
        /// <returns>Subjects of the detected root certificates.</returns>
        public static List<string> GetRequiredRootCertsFromSigningCerts(X509Certificate2Collection signingCerts, X509Certificate2Collection intermediateCerts, out string messages)
        {

            messages = string.Empty;
            StringBuilder errorMessages = new StringBuilder();

            List<string> rootCertSubjects = new List<string>();

            // Each signing certificate gets its own chain, and a failure for one only adds a
            // message and moves on to the next.
            foreach (X509Certificate2 cert in signingCerts)
            {

                using (X509Chain chain = new X509Chain())
                {

                    try
                    {

                        // The extra store lets the chain reach certificates shipped with the file,
                        // including a root that is not yet trusted on this machine.
                        if (intermediateCerts != null && intermediateCerts.Count > 0) { chain.ChainPolicy.ExtraStore.AddRange(intermediateCerts); }

                        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                        // Revocation and validity dates are ignored because only the path up to
                        // the root matters, so an expired signer still resolves to its root.
                        chain.ChainPolicy.VerificationFlags |= X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.IgnoreNotTimeNested;
                        // A failed build is only reported; the elements of a partial chain are
                        // still examined below, for example when it ends in an untrusted root.
                        if (!chain.Build(cert))
                        {
                            errorMessages.AppendLine("Failed to verify certificate chain for certificate: " + cert.Subject);
                            errorMessages.AppendLine("Status length: " + chain.ChainStatus.Length.ToString());
                            if (chain.ChainStatus.Length > 0) { for (int index = 0; index < chain.ChainStatus.Length; index++) { errorMessages.AppendLine("Status[" + index.ToString() + "]: " + chain.ChainStatus[index].Status.ToString() + " " + chain.ChainStatus[index].StatusInformation); } }
                        }

                    }
                    catch (Exception ex)
                    {
                        errorMessages.AppendLine("ERROR: Failed to build chain: " + ex.Message);
                        // Skips to the next signing certificate; the using block still disposes
                        // the chain.
                        continue;
                    }

                    try
                    {

                        string subject = string.Empty;

                        // The root is taken to be the first element whose issuer string equals its
                        // own subject, that is, a self-issued certificate.
                        X509ChainElement rootCert = chain.ChainElements.Cast<X509ChainElement>().FirstOrDefault(x => x.Certificate.Issuer.Equals(x.Certificate.Subject));
                        if (rootCert == null || rootCert.Certificate == null)
                        {
                            errorMessages.AppendLine("No root cert found for: " + cert.Subject);
                            // Fallback: finds the first element whose issuer is not the subject of
                            // any element, and reports that issuer as the required root. Example:
                            // chain [leaf, CA1] where CA1's issuer is "CN=Root"; the leaf's issuer
                            // CA1 is in the chain, CA1's issuer is not, so "CN=Root" is used.
                            foreach (X509ChainElement element in chain.ChainElements)
                            {
                                rootCert = chain.ChainElements.Cast<X509ChainElement>().FirstOrDefault(x => element.Certificate.Issuer.Equals(x.Certificate.Subject));
                                if (rootCert == null || rootCert.Certificate == null)
                                {
                                    subject = element.Certificate.Issuer;
                                    break;
                                }
                            }
                            // If every issuer was found inside the chain, nothing is added for
                            // this certificate.
                            if (string.IsNullOrEmpty(subject)) { continue; }
                        }
                        else
                        {
                            subject = rootCert.Certificate.Subject;
                        }

                        if (!rootCertSubjects.Contains(subject)) { rootCertSubjects.Add(subject); }

                    }
                    catch (Exception ex)
                    {
                        errorMessages.AppendLine("ERROR: Failed to create chain: " + ex.Message);
                        continue;
                    }

                }

            }

            messages = errorMessages.ToString();
            return rootCertSubjects;
        }

        /// <summary>
        /// Grants rights to private and public key files associated with a specified certificate.
        /// </summary>
        /// <param name="certificate">The certificate to which is associated given user access.</param>
        /// <param name="user">The user to associate with given rights on private key.</param>
        /// <param name="accessRights">The access rights to grant for given user.</param>
        /// <param name="controlType">Type of control; allow or deny.</param>
        public static void SetAccessToPrivateKey(X509Certificate2 certificate, string user, FileSystemRights accessRights = FileSystemRights.Read, AccessControlType controlType = AccessControlType.Allow)
        {

            if (certificate == null) { throw new ArgumentNullException("certificate"); }
            if (string.IsNullOrEmpty(user)) { throw new ArgumentNullException("user"); }

            // The key type is picked in the order RSA, ECDsa, DSA, taking the first one that is
            // not null.
            RSA rsa = certificate.GetRSAPrivateKey();
            ECDsa ecdsa = certificate.GetECDsaPrivateKey();
            DSA dsa = certificate.GetDSAPrivateKey();

            string uniqueKeyName = string.Empty;
            // Every branch that reaches the code below assigns this, which the fallback call
            // needs.
            CngKey cngKey;

            if (rsa != null) 
            {
                // Only CNG-backed keys are handled; an RSA key of another type, such as a
                // CryptoAPI provider, makes the method log and return without changing anything.
                RSACng cng = rsa as RSACng;
                if (cng == null) { LogFile.Out("ERROR: Failed convert RSA key to RSACng."); return;  }
                uniqueKeyName = cng.Key.UniqueName;
                cngKey = cng.Key;
            }
            else if (ecdsa != null)
            {
                ECDsaCng cng = ecdsa as ECDsaCng;
                if (cng == null) { LogFile.Out("ERROR: Failed convert ECDsa key to ECDsaCng."); return; }
                uniqueKeyName = cng.Key.UniqueName;
                cngKey = cng.Key;
            }
            else if (dsa != null)
            {
                DSACng cng = dsa as DSACng;
                if (cng == null) { LogFile.Out("ERROR: Failed convert DSA key to DSACng."); return; }
                uniqueKeyName = cng.Key.UniqueName;
                cngKey = cng.Key;
            }
            else
            {
                LogFile.Out("ERROR: No private key!");
                return;
            }

            string privateKeyPath = FindKeyLocation(uniqueKeyName);

            if (!string.IsNullOrEmpty(privateKeyPath))
            {
                try
                {

                    // The key file name is the CNG unique name, joined to the directory where it
                    // was found.
                    FileInfo keyFile = new FileInfo(Path.Combine(privateKeyPath, uniqueKeyName));

                    FileSecurity fileSecurity = keyFile.GetAccessControl();
                    // An account name that cannot be resolved throws inside the try and is only
                    // logged.
                    NTAccount account = new NTAccount(user);
                    // The rule is added alongside the existing entries of the file's ACL rather
                    // than replacing them.
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(account, accessRights, controlType));
                    keyFile.SetAccessControl(fileSecurity);

                }
                catch (Exception ex)
                {
                    LogFile.Out("Failed to update access rights of certificate: " + ex.Message);
                }
            }
            else
            {
                // The fallback runs only when no key file was found; a failure while editing a
                // found file's ACL is logged without trying it.
                LogFile.Out("Private key file path not found. Try using security descriptor method.");
                SetAccessToPrivateKeyWithSecurityDescriptor(cngKey, user, accessRights, controlType);
            }
        }

        /// <summary>
        /// Grants rights to a private and public key associated with a specified certficate by using a security descriptor.
        /// </summary>
        /// <param name="cngKey">The key whose security descriptor is updated.</param>
        /// <param name="user">The user to associate with given rights on private key.</param>
        /// <param name="accessRights">The access rights to grant for given user.</param>
        /// <param name="controlType">Type of control; allow or deny.</param>
        private static void SetAccessToPrivateKeyWithSecurityDescriptor(CngKey cngKey, string user, FileSystemRights accessRights = FileSystemRights.Read, AccessControlType controlType = AccessControlType.Allow)
        {
            try
            {

                // Reads the key's security descriptor property, asking for its discretionary
                // access list only.
                CngProperty prop = cngKey.GetProperty("Security Descr", DaclSecurityInformation);
                byte[] securityDescriptor = prop.GetValue();

                if (securityDescriptor == null)
                {
                    LogFile.Out("ERROR: Property value 'Security Descr' is null.");
                    return;
                }

                // FileSecurity is used to parse and edit the binary descriptor, since the
                // requested rights are expressed as FileSystemRights values.
                FileSecurity fileSecurity = new FileSecurity();
                fileSecurity.SetSecurityDescriptorBinaryForm(securityDescriptor);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(user, accessRights, controlType));

                // Persist stores the change with the key, and the DACL flag limits the write to
                // the access list.
                CngProperty updProp = new CngProperty(prop.Name, fileSecurity.GetSecurityDescriptorBinaryForm(), CngPropertyOptions.Persist | DaclSecurityInformation);

                cngKey.SetProperty(updProp);
            }
            catch (CryptographicException ex)
            {
                // Only cryptographic errors are caught; other exceptions, such as an unresolvable
                // user name, reach the caller of SetAccessToPrivateKey.
                LogFile.Out("ERROR: Failed to get property value 'Security Descr'. " + ex.Message);
            }
        }

    }
}
