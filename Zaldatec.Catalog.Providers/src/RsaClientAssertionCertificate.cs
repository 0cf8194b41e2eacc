using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace Zaldatec.Catalog.Providers
{
    /// <summary>
    /// Signs ADAL's client assertion (RS256) with the certificate's private key. ADAL's ClientAssertionCertificate
    /// reopens the key through its CSP key container, which Mono does not keep for a key read from a .pfx file.
    /// </summary>
    internal class RsaClientAssertionCertificate : IClientAssertionCertificate
    {
        private readonly X509Certificate2 _certificate;

        public RsaClientAssertionCertificate(string clientId, X509Certificate2 certificate)
        {
            ClientId = clientId;
            _certificate = certificate;
        }

        public string ClientId { get; }

        /// <summary>
        /// Gets the certificate's SHA-1 hash, base64url encoded (the assertion's "x5t").
        /// </summary>
        public string Thumbprint => Convert.ToBase64String(_certificate.GetCertHash()).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// message is the assertion's encoded header and payload; its UTF-8 bytes are what gets
        /// signed.
        /// </summary>
        public byte[] Sign(string message)
        {
            // Disposed after each signature; GetRSAPrivateKey gives null for a certificate without
            // a private key.
            using (RSA rsa = _certificate.GetRSAPrivateKey())
            {
                // RS256 is SHA-256 with PKCS#1 v1.5 padding, matching the algorithm the assertion
                // names.
                return rsa.SignData(Encoding.UTF8.GetBytes(message), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
