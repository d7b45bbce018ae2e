// Stand-in for System.Security.Cryptography.X509Certificates.CertificateRequest, compiled into the
// add-in for Mono, which lacks it (TypeLoadException against the net48 reference,
// PlatformNotSupportedException in its own System.dll). The certificate is built by BouncyCastle
// from the request's subject, key, extensions and dates. Mono's X509Store.Add keeps only the
// certificate and its Open finds a private key only in Mono's key-pair store, in the container
// named by the hash of the certificate's to-be-signed part, so the key is left there too (for the
// user's and the machine's stores).
using System.Collections.ObjectModel;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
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
                generator.AddExtension(extension.Oid.Value, extension.Critical, Asn1Object.FromByteArray(extension.RawData));

            var signer = new Asn1SignatureFactory(hashAlgorithm.Name + "WITHRSA", pair.Private);
            var generated = generator.Generate(signer);
            string container;
            using (HashAlgorithm hash = HashAlgorithm.Create(hashAlgorithm.Name))
                container = BitConverter.ToString(hash.ComputeHash(generated.GetTbsCertificate())).Replace("-", string.Empty);

            foreach (CspProviderFlags store in new[] { CspProviderFlags.NoFlags, CspProviderFlags.UseMachineKeyStore })
            {
                try
                {
                    var csp = new CspParameters { KeyContainerName = container, Flags = store };
                    using (var persisted = new RSACryptoServiceProvider(csp))
                    {
                        persisted.ImportParameters(parameters);
                        persisted.PersistKeyInCsp = true;
                    }
                }
                catch (CryptographicException) { }
                catch (UnauthorizedAccessException) { }
            }

            // Mono refuses X509Certificate2.PrivateKey: the key comes with the certificate in a PKCS#12.
            var pkcs12 = new Pkcs12StoreBuilder().Build();
            pkcs12.SetKeyEntry("key", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(generated) });
            using (var pfx = new System.IO.MemoryStream())
            {
                pkcs12.Save(pfx, new char[0], new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), string.Empty, X509KeyStorageFlags.Exportable);
            }
        }
    }
}
