using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Mimera.Common.Installation.IntegrityCheck
{
    /// <summary>
    /// A certificate as its PEM text, subject and issuer, with the extra certificates of its
    /// chain. Certificate is decoded from the PEM text and is null when that is empty.
    /// </summary>
    public class CertificateInfo : IDisposable
    {
        private readonly List<CertificateInfo> mExtraCertificateInfos = new List<CertificateInfo>();

        public CertificateInfo(string issuer, string pem, string subject)
        {
            Issuer = issuer;
            Pem = pem;
            Subject = subject;
            if (!string.IsNullOrEmpty(pem))
            {
                Certificate = new X509Certificate2(Encoding.ASCII.GetBytes(pem));
            }
        }

        /// <summary>
        /// Takes a certificate with its private key, e.g. from a PFX, so that package hashes can
        /// be signed with it. Pem, Subject and Issuer are filled from the certificate.
        /// </summary>
        public CertificateInfo(X509Certificate2 certificate)
        {
            Certificate = certificate;
            Issuer = certificate.Issuer;
            Subject = certificate.Subject;
            Pem = "-----BEGIN CERTIFICATE-----" + Environment.NewLine
                + Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + Environment.NewLine
                + "-----END CERTIFICATE-----";
        }

        public X509Certificate2 Certificate { get; private set; }
        public string Issuer { get; }
        public string Pem { get; }
        public string Subject { get; }

        public void AddExtraCertificateInfo(string issuer, string pem, string subject)
        {
            mExtraCertificateInfos.Add(new CertificateInfo(issuer, pem, subject));
        }

        public List<CertificateInfo> GetExtraCertificateInfos()
        {
            return new List<CertificateInfo>(mExtraCertificateInfos);
        }

        public void Dispose()
        {
            Certificate?.Dispose();
            Certificate = null;
            foreach (CertificateInfo extraCertificateInfo in mExtraCertificateInfos)
            {
                extraCertificateInfo.Dispose();
            }
        }
    }
}
