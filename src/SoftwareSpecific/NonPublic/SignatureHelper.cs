/*
 * Hashes data with SHA-256, then signs that hash or checks a signature over it with the RSA key of
 * an X.509 certificate, using PKCS#1 v1.5 padding; GetHash produces the 32-byte value that the
 * other two methods expect as their hash input.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Mimera.Common.Installation.SoftwareSpecific.NonPublic
{
    /// <summary>
    /// SHA-256 hashes, signed and verified with a certificate's RSA key (PKCS#1).
    /// </summary>
    public static class SignatureHelper
    {
        public static byte[] GetHash(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }

        /// <summary>
        /// Needs the certificate's private key.
        /// </summary>
        public static byte[] GetSignedHash(byte[] hash, X509Certificate2 certificate)
        {
            using (RSA rsa = certificate.GetRSAPrivateKey())
            {
                // SignHash treats the given bytes as an already computed SHA-256 hash, so the data
                // must go through GetHash first.
                return rsa.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        public static bool VerifySignedHash(byte[] hash, byte[] signature, X509Certificate2 certificate)
        {
            using (RSA rsa = certificate.GetRSAPublicKey())
            {
                return rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
