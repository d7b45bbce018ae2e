/*
 * Signs Excel workbooks and checks those signatures later. To sign, the hex content hash from
 * WorkbookHashHelper is decoded to bytes and RSA-signed with SHA-256 and PKCS#1 v1.5 padding,
 * using a CyroVo certificate from the personal stores. The result is stored with certificate and
 * user metadata as SignatureInfo XML in a custom XML part. Verification reloads that part,
 * recomputes and compares the hash, then checks the signature with the store certificate or with
 * the embedded one if it chains to a trusted root. Smaller helpers handle file read-only state,
 * finding or deleting the signature part, and the add-in version.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using cyrovo.Models;
using cyrovo.Helpers;

namespace cyrovo.Services
{
    internal class DigitalSignatureService
    {
        /// <summary>
        /// Load, remove and presence checks match each custom XML part's NamespaceURI against this
        /// with exact ordinal equality. So SignatureInfo.ToXml must emit this namespace or a stored
        /// signature is never found again.
        /// </summary>
        private const string SignatureNamespace = "http://cyrovo.local/signature";
        private const string CertificateSubjectName = "CN=CyroVo Digital Signature";
        /// <summary>
        /// Static, so every instance shares it. It is only a hint: FindCyroVoCertificate searches
        /// the stores again and falls back to a subject search when the thumbprint no longer
        /// matches anything.
        /// </summary>
        private static string _cachedThumbprint;

        /// <summary>
        /// Signs the workbook with CyroVo certificate.
        /// </summary>
        public bool SignWorkbook(Excel.Workbook workbook)
        {
            // A null workbook returns false with no message. Every later failure shows an error
            // dialog before returning false. The checks run in order: certificate, private key,
            // hash, signature, storage.
            if (workbook == null) return false;

            try
            {
                var cert = FindCyroVoCertificate();
                if (cert == null)
                {
                    UiHelper.ShowError(
                        "Không tìm thấy chứng chỉ CyroVo trong hệ thống.\nVui lòng chạy công cụ cài đặt chứng chỉ trước.",
                        "Lỗi chữ ký số");
                    return false;
                }

                // Check if certificate has private key (needed for signing)
                if (!cert.HasPrivateKey)
                {
                    UiHelper.ShowError(
                        "Chứng chỉ không có private key.\nVui lòng cài đặt lại chứng chỉ.",
                        "Lỗi chữ ký số");
                    return false;
                }

                // Compute workbook hash
                string contentHash = WorkbookHashHelper.ComputeWorkbookHash(workbook);
                // Null or empty means the hash helper could not process the workbook. Signing
                // stops here because there would be nothing meaningful to sign.
                if (string.IsNullOrEmpty(contentHash))
                {
                    UiHelper.ShowError("Không thể tính toán hash của tài liệu.", "Lỗi chữ ký số");
                    return false;
                }

                // Convert hash to bytes for signing
                byte[] hashBytes = CryptoHelper.FromHexString(contentHash);

                // Sign the hash
                byte[] signature = SignData(hashBytes, cert);
                // SignData hashes the decoded hash bytes again with SHA-256. The signature
                // therefore covers SHA-256 of those bytes, and VerifySignature must use the same
                // algorithm and padding. A null result means the certificate has no RSA private
                // key or the signing threw.
                if (signature == null)
                {
                    UiHelper.ShowError("Không thể tạo chữ ký số.", "Lỗi chữ ký số");
                    return false;
                }

                // Create signature info
                var signatureInfo = new SignatureInfo
                {
                    Version = 1,
                    ContentHash = contentHash,
                    Signature = Convert.ToBase64String(signature),
                    CertificateThumbprint = cert.Thumbprint,
                    PublicKey = Convert.ToBase64String(cert.Export(X509ContentType.Cert)),
                    CertificateSubject = cert.Subject,
                    SignedAtUtc = DateTime.UtcNow,
                    SignedBy = Environment.UserName,
                    MachineName = Environment.MachineName,
                    AddinVersion = GetAddinVersion()
                };

                // Store signature in workbook
                bool stored = StoreSignature(workbook, signatureInfo);
                // PublicKey in the SignatureInfo holds the whole certificate exported as DER, with
                // no private key. VerifyUsingPublicKey rebuilds an X509Certificate2 from it when
                // the thumbprint is not in any store on the verifying machine.
                if (!stored)
                {
                    UiHelper.ShowError("Không thể lưu chữ ký vào tài liệu.", "Lỗi chữ ký số");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Catches throws not handled above, for example from hex decoding or certificate
                // export, and reports their message.
                UiHelper.ShowError($"Lỗi khi ký tài liệu: {ex.Message}", "Lỗi chữ ký số");
                return false;
            }
        }

        /// <summary>
        /// Verifies the signature of the workbook.
        /// </summary>
        public SignatureStatus VerifyWorkbook(Excel.Workbook workbook)
        {
            // A null workbook yields Error rather than None. Results are None for no usable
            // signature, Error when the hash can't be computed or something throws, and Invalid
            // for a content change or a failed signature check.
            if (workbook == null) return SignatureStatus.Error;

            try
            {
                // Load signature from workbook
                var signatureInfo = LoadSignature(workbook);
                // A part that is missing, unparsable or rejected by IsValid counts as unsigned,
                // not as tampered.
                if (signatureInfo == null || !signatureInfo.IsValid())
                {
                    return SignatureStatus.None;
                }

                // Compute current workbook hash
                string currentHash = WorkbookHashHelper.ComputeWorkbookHash(workbook);
                if (string.IsNullOrEmpty(currentHash))
                {
                    return SignatureStatus.Error;
                }

                // Compare hashes
                if (!string.Equals(currentHash, signatureInfo.ContentHash, StringComparison.OrdinalIgnoreCase))
                {
                    // The comparison ignores case, so hex digests differing only in letter case,
                    // such as "3F" and "3f", still match.
                    return SignatureStatus.Invalid; // Hash mismatch - content was modified
                }

                // Find certificate - try thumbprint first, then use public key from signature
                X509Certificate2 cert = FindCertificateByThumbprint(signatureInfo.CertificateThumbprint);
                // A store certificate matched by thumbprint is used directly, without the chain
                // check applied to the embedded certificate.
                if (cert == null && !string.IsNullOrEmpty(signatureInfo.PublicKey))
                {
                    // Certificate not in store: the one the signature carries counts only if this machine trusts it
                    return VerifyUsingPublicKey(signatureInfo);
                }
                else if (cert != null)
                {
                    // Verify signature using certificate from store
                    byte[] hashBytes = CryptoHelper.FromHexString(signatureInfo.ContentHash);
                    // Malformed Base64 or hex here throws and ends in the outer catch, which
                    // returns Error.
                    byte[] signatureBytes = Convert.FromBase64String(signatureInfo.Signature);

                    return VerifySignature(hashBytes, signatureBytes, cert)
                        ? SignatureStatus.Valid
                        : SignatureStatus.Invalid;
                }

                // No certificate and no public key - can't verify
                return SignatureStatus.Invalid;
            }
            catch
            {
                return SignatureStatus.Error;
            }
        }

        /// <summary>
        /// Verifies signature using public key from signature (fallback when certificate not in store).
        /// A certificate that does not chain to a root this machine trusts gives Invalid, since anyone
        /// can re-sign a changed workbook with a certificate of their own.
        /// </summary>
        private SignatureStatus VerifyUsingPublicKey(SignatureInfo signatureInfo)
        {
            try
            {
                // Load certificate from public key bytes
                byte[] publicKeyBytes = Convert.FromBase64String(signatureInfo.PublicKey);
                var cert = new X509Certificate2(publicKeyBytes);
                // X509Certificate2.Verify runs chain validation under the basic policy. An
                // untrusted root or an expired certificate gives Invalid before the signature is
                // checked.
                if (!cert.Verify()) return SignatureStatus.Invalid;

                // Verify signature
                byte[] hashBytes = CryptoHelper.FromHexString(signatureInfo.ContentHash);
                byte[] signatureBytes = Convert.FromBase64String(signatureInfo.Signature);

                return VerifySignature(hashBytes, signatureBytes, cert)
                    ? SignatureStatus.Valid
                    : SignatureStatus.Invalid;
            }
            catch
            {
                // Any decode, certificate-load or crypto exception in this path reports Invalid,
                // not Error as in VerifyWorkbook.
                return SignatureStatus.Invalid;
            }
        }

        /// <summary>
        /// Gets signature info from workbook.
        /// </summary>
        public SignatureInfo GetSignatureInfo(Excel.Workbook workbook)
        {
            // Returns whatever LoadSignature parsed, without IsValid or hash checks. This suits
            // display, not trust decisions.
            if (workbook == null) return null;

            try
            {
                return LoadSignature(workbook);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The cached thumbprint is tried first across both stores. Otherwise the subject search
        /// runs in LocalMachine and CurrentUser and the winner's thumbprint is cached. Returns null
        /// if neither store has a matching certificate within its validity period.
        /// </summary>
        private X509Certificate2 FindCyroVoCertificate()
        {
            if (!string.IsNullOrEmpty(_cachedThumbprint))
            {
                var cert = FindCertificateByThumbprint(_cachedThumbprint);
                if (cert != null) return cert;
            }

            // The newer certificate wins, so one re-created in CurrentUser beside an older
            // LocalMachine one is used.
            var found = FindCertificateBySubject(StoreLocation.LocalMachine);
            var userCert = FindCertificateBySubject(StoreLocation.CurrentUser);
            // If LocalMachine yields nothing, the CurrentUser result is used even when it is also
            // null. If both exist, CurrentUser replaces LocalMachine only when its NotBefore is
            // strictly later, so equal start times keep LocalMachine.
            if (found == null || (userCert != null && userCert.NotBefore > found.NotBefore))
            {
                found = userCert;
            }

            if (found != null)
            {
                _cachedThumbprint = found.Thumbprint;
            }

            return found;
        }

        /// <summary>
        /// Returns the first certificate, in store enumeration order, whose subject contains
        /// "CyroVo" (case-sensitive) and whose validity window includes the current local time.
        /// Private keys are not checked here; SignWorkbook does that. Any store error is swallowed
        /// and gives null.
        /// </summary>
        private X509Certificate2 FindCertificateBySubject(StoreLocation location)
        {
            try
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadOnly);
                    foreach (var cert in store.Certificates)
                    {
                        if (cert.Subject.Contains("CyroVo"))
                        {
                            // Check if certificate is valid (not expired)
                            if (cert.NotAfter > DateTime.Now && cert.NotBefore <= DateTime.Now)
                            {
                                return cert;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Ignore errors
            }

            return null;
        }

        /// <summary>
        /// Searches LocalMachine, then CurrentUser. Each store has its own try, so failing to open
        /// one still lets the other be searched.
        /// </summary>
        private X509Certificate2 FindCertificateByThumbprint(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint)) return null;

            try
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);
                    // validOnly is false, so expired or untrusted certificates still match by
                    // thumbprint.
                    var certs = store.Certificates.Find(
                        X509FindType.FindByThumbprint,
                        thumbprint,
                        false);
                    if (certs.Count > 0) return certs[0];
                }
            }
            catch
            {
                // Ignore errors
            }

            try
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    var certs = store.Certificates.Find(
                        X509FindType.FindByThumbprint,
                        thumbprint,
                        false);
                    if (certs.Count > 0) return certs[0];
                }
            }
            catch
            {
                // Ignore errors
            }

            return null;
        }

        /// <summary>
        /// GetRSAPrivateKey gives null for non-RSA keys, which becomes a null signature. Any
        /// exception, such as a key that may not be used for signing, also returns null.
        /// </summary>
        private byte[] SignData(byte[] data, X509Certificate2 cert)
        {
            try
            {
                using (RSA rsa = cert.GetRSAPrivateKey())
                {
                    if (rsa == null) return null;
                    // Use SHA256 for hash algorithm (modern standard)
                    return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors SignData: same SHA-256 hash and PKCS#1 v1.5 padding over the same bytes. A null
        /// key or any exception gives false.
        /// </summary>
        private bool VerifySignature(byte[] data, byte[] signature, X509Certificate2 cert)
        {
            try
            {
                using (RSA rsa = cert.GetRSAPublicKey())
                {
                    if (rsa == null) return false;
                    // Use SHA256 for hash algorithm (modern standard)
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the old signature part first so LoadSignature finds the new one. RemoveSignature
        /// deletes only the first matching part. If Add throws, the earlier part is already gone
        /// and false is returned.
        /// </summary>
        private bool StoreSignature(Excel.Workbook workbook, SignatureInfo info)
        {
            try
            {
                // Remove existing signature if any
                RemoveSignature(workbook);

                // Create XML content
                string xmlContent = info.ToXml();

                // Store in CustomXMLPart
                workbook.CustomXMLParts.Add(xmlContent, System.Reflection.Missing.Value);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the parse of the first part whose namespace matches. If reading or parsing that
        /// part throws, the search moves to the next part. If FromXml returns null, that null is
        /// returned at once.
        /// </summary>
        private SignatureInfo LoadSignature(Excel.Workbook workbook)
        {
            try
            {
                var xmlParts = workbook.CustomXMLParts;
                foreach (Office.CustomXMLPart part in xmlParts)
                {
                    try
                    {
                        if (part.NamespaceURI == SignatureNamespace)
                        {
                            string xmlContent = part.XML;
                            return SignatureInfo.FromXml(xmlContent);
                        }
                    }
                    catch
                    {
                        // Continue searching
                    }
                }
            }
            catch
            {
                // Ignore errors
            }

            return null;
        }

        /// <summary>
        /// Tries the ClickOnce deployment version, then the informational, file and assembly
        /// versions. Each value goes through NormalizeVersionString, and "Unknown" is returned when
        /// all are blank or placeholders.
        /// </summary>
        private string GetAddinVersion()
        {
            // Prefer ClickOnce deployed version (if running from deployment)
            try
            {
                var v = TryGetClickOnceVersion();
                if (!string.IsNullOrWhiteSpace(v))
                {
                    return v;
                }
            }
            catch
            {
                // ignore and fallback to assembly info
            }

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Prefer informational version when available
            try
            {
                var infoVersion = assembly
                    .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                    ?.InformationalVersion;
                var normalized = NormalizeVersionString(infoVersion);
                if (!string.IsNullOrWhiteSpace(normalized)) return normalized;
            }
            catch
            {
                // ignore
            }

            // Fallback to file version
            try
            {
                var fileVersion = assembly
                    .GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>()
                    ?.Version;
                var normalized = NormalizeVersionString(fileVersion);
                if (!string.IsNullOrWhiteSpace(normalized)) return normalized;
            }
            catch
            {
                // ignore
            }

            // Final fallback to assembly version
            try
            {
                var asmVersion = assembly.GetName().Version?.ToString();
                var normalized = NormalizeVersionString(asmVersion);
                return normalized ?? "Unknown";
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Looks up ApplicationDeployment by reflection, first by fully qualified name and then by
        /// partial name, so runs without System.Deployment just return null. Returns null unless
        /// the app is network-deployed and exposes a CurrentVersion.
        /// </summary>
        private string TryGetClickOnceVersion()
        {
            // Avoid hard dependency on System.Deployment for non-ClickOnce runs
            try
            {
                var deploymentType =
                    Type.GetType(
                        "System.Deployment.Application.ApplicationDeployment, System.Deployment, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
                        throwOnError: false) ??
                    Type.GetType("System.Deployment.Application.ApplicationDeployment, System.Deployment", throwOnError: false);

                if (deploymentType == null) return null;

                var isNetworkDeployedProp = deploymentType.GetProperty("IsNetworkDeployed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (isNetworkDeployedProp == null) return null;

                // The boxed property value is unboxed to bool, with null treated as not deployed.
                var isDeployed = (bool)(isNetworkDeployedProp.GetValue(null) ?? false);
                if (!isDeployed) return null;

                var currentDeploymentProp = deploymentType.GetProperty("CurrentDeployment", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (currentDeploymentProp == null) return null;

                var deployment = currentDeploymentProp.GetValue(null);
                if (deployment == null) return null;

                var currentVersionProp = deployment.GetType().GetProperty("CurrentVersion", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var currentVersion = currentVersionProp?.GetValue(deployment) as Version;

                if (currentVersion == null) return null;

                return currentVersion.ToString();
            }
            catch
            {
                return null;
            }
        }

        internal static string NormalizeVersionString(string v)
        {
            if (string.IsNullOrWhiteSpace(v)) return null;

            v = v.Trim();

            // Common non-release placeholders
            if (string.Equals(v, "1.0.0.0", StringComparison.OrdinalIgnoreCase)) return null;
            if (string.Equals(v, "0.0.0.0", StringComparison.OrdinalIgnoreCase)) return null;
            if (string.Equals(v, "Unknown", StringComparison.OrdinalIgnoreCase)) return null;

            return v;
        }

        /// <summary>
        /// Checks if workbook is read-only.
        /// </summary>
        public bool IsWorkbookReadOnly(Excel.Workbook workbook)
        {
            // True if Excel opened the workbook read-only, or if the file on disk has the ReadOnly
            // attribute. An unsaved workbook's FullName names no existing file, so only the Excel
            // flag counts. Errors give false.
            if (workbook == null) return false;

            try
            {
                // Check if workbook is read-only
                if (workbook.ReadOnly) return true;

                // Check if file is read-only
                string filePath = workbook.FullName;
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    var fileInfo = new System.IO.FileInfo(filePath);
                    if ((fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to remove read-only attribute from file if possible.
        /// </summary>
        public bool RemoveReadOnlyAttribute(Excel.Workbook workbook)
        {
            // Clears only the file system attribute; Excel's read-only state for the open workbook
            // is not changed here. Returns true when the attribute was cleared and also when there
            // was nothing to clear, including an unsaved workbook. False means a null workbook or
            // an exception.
            if (workbook == null) return false;

            try
            {
                string filePath = workbook.FullName;
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    var fileInfo = new System.IO.FileInfo(filePath);
                    if ((fileInfo.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                    {
                        fileInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                        return true;
                    }
                }
                return true; // If not read-only, return true
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes signature from workbook.
        /// </summary>
        public bool RemoveSignature(Excel.Workbook workbook)
        {
            // Deletes only the first part in the signature namespace and returns true. False means
            // no such part was found or enumeration failed.
            if (workbook == null) return false;

            try
            {
                var xmlParts = workbook.CustomXMLParts;
                foreach (Office.CustomXMLPart part in xmlParts)
                {
                    try
                    {
                        if (part.NamespaceURI == SignatureNamespace)
                        {
                            part.Delete();
                            return true;
                        }
                    }
                    catch
                    {
                        // Continue searching
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if workbook has signature.
        /// </summary>
        public bool HasSignature(Excel.Workbook workbook)
        {
            // Checks only that a part with the signature namespace exists. Unlike VerifyWorkbook,
            // it does not parse the XML or apply IsValid.
            if (workbook == null) return false;

            try
            {
                var xmlParts = workbook.CustomXMLParts;
                foreach (Office.CustomXMLPart part in xmlParts)
                {
                    try
                    {
                        if (part.NamespaceURI == SignatureNamespace)
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // Continue searching
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
