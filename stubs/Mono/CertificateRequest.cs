// Stand-in for System.Security.Cryptography.X509Certificates.CertificateRequest, compiled into the
// add-in for Mono, which lacks it (TypeLoadException against the net48 reference,
// PlatformNotSupportedException in its own System.dll). The certificate is built by BouncyCastle
// from the request's subject, key, extensions and dates. Mono's X509Store.Add keeps only the
// certificate and its Open finds a private key only in Mono's key-pair store, under the
// certificate's hash, so the key is left there too (for the user's and the machine's stores).
using System.Collections.ObjectModel;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace System.Security.Cryptography.X509Certificates
{
    public sealed class CertificateRequest
    {
        private readonly string subjectName;
        private readonly RSA key;
        private readonly HashAlgorithmName hashAlgorithm;

        public CertificateRequest(string subjectName, RSA key, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            this.subjectName = subjectName;
            this.key = key;
            this.hashAlgorithm = hashAlgorithm;
        }

        public Collection<X509Extension> CertificateExtensions { get; } = new Collection<X509Extension>();

        public X509Certificate2 CreateSelfSigned(DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            RSAParameters parameters = key.ExportParameters(true);
            AsymmetricCipherKeyPair pair = DotNetUtilities.GetRsaKeyPair(parameters);
            var name = new X509Name(subjectName);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(128, new SecureRandom()).Add(BigInteger.One));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(notBefore.UtcDateTime);
            generator.SetNotAfter(notAfter.UtcDateTime);
            generator.SetPublicKey(pair.Public);
            foreach (X509Extension extension in CertificateExtensions)
                generator.AddExtension(extension.Oid.Value, extension.Critical, extension.RawData);

            var signer = new Asn1SignatureFactory(hashAlgorithm.Name + "WITHRSA", pair.Private);
            var certificate = new X509Certificate2(generator.Generate(signer).GetEncoded());

            foreach (CspProviderFlags store in new[] { CspProviderFlags.NoFlags, CspProviderFlags.UseMachineKeyStore })
            {
                try
                {
                    var csp = new CspParameters { KeyContainerName = certificate.Thumbprint, Flags = store };
                    using (var persisted = new RSACryptoServiceProvider(csp))
                    {
                        persisted.ImportParameters(parameters);
                        persisted.PersistKeyInCsp = true;
                    }
                }
                catch (CryptographicException) { }
                catch (UnauthorizedAccessException) { }
            }

            var privateKey = new RSACryptoServiceProvider();
            privateKey.ImportParameters(parameters);
            certificate.PrivateKey = privateKey;
            return certificate;
        }
    }
}
