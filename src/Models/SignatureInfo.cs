using System;
using System.Globalization;
using System.Xml.Linq;

namespace cyrovo.Models
{
    /// <summary>
    /// A workbook's signature, stored as a custom XML part in the namespace
    /// http://cyrovo.local/signature.
    /// </summary>
    public class SignatureInfo
    {
        private static readonly XNamespace Ns = "http://cyrovo.local/signature";

        public int Version { get; set; }
        public string ContentHash { get; set; }
        public string Signature { get; set; }
        public string CertificateThumbprint { get; set; }
        public string PublicKey { get; set; }
        public string CertificateSubject { get; set; }
        public DateTime SignedAtUtc { get; set; }
        public string SignedBy { get; set; }
        public string MachineName { get; set; }
        public string AddinVersion { get; set; }

        /// <summary>True when the hash, the signature and a way to find the key are present.</summary>
        public bool IsValid() =>
            !string.IsNullOrEmpty(ContentHash) && !string.IsNullOrEmpty(Signature) &&
            (!string.IsNullOrEmpty(CertificateThumbprint) || !string.IsNullOrEmpty(PublicKey));

        public string ToXml() =>
            new XElement(Ns + "signature",
                new XElement(Ns + "version", Version),
                new XElement(Ns + "contentHash", ContentHash),
                new XElement(Ns + "signature", Signature),
                new XElement(Ns + "certificateThumbprint", CertificateThumbprint),
                new XElement(Ns + "publicKey", PublicKey),
                new XElement(Ns + "certificateSubject", CertificateSubject),
                new XElement(Ns + "signedAtUtc", SignedAtUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)),
                new XElement(Ns + "signedBy", SignedBy),
                new XElement(Ns + "machineName", MachineName),
                new XElement(Ns + "addinVersion", AddinVersion)).ToString();

        public static SignatureInfo FromXml(string xml)
        {
            XElement root = XElement.Parse(xml);
            string Get(string name) => (string)root.Element(Ns + name);
            return new SignatureInfo
            {
                Version = int.TryParse(Get("version"), out int version) ? version : 0,
                ContentHash = Get("contentHash"),
                Signature = Get("signature"),
                CertificateThumbprint = Get("certificateThumbprint"),
                PublicKey = Get("publicKey"),
                CertificateSubject = Get("certificateSubject"),
                SignedAtUtc = DateTime.Parse(Get("signedAtUtc"), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                SignedBy = Get("signedBy"),
                MachineName = Get("machineName"),
                AddinVersion = Get("addinVersion")
            };
        }
    }
}
