/*
 * Creates, installs, backs up, restores and removes a self-signed signing certificate for the
 * current Windows user, and reports each step through UiHelper dialogs unless messages are turned
 * off. Certificates are recognised only by a substring of their subject, so lookup, replacement
 * and removal all act on every certificate whose subject contains that marker. InstallCertificate
 * and RestoreFromBackup follow the same store order: when the process runs as administrator they
 * try LocalMachine first, and they fall back to CurrentUser if that fails. After each successful
 * install, a PFX copy of the certificate is encrypted and written under the roaming AppData folder
 * so that RestoreFromBackup can put it back later.
 */
using cyrovo.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Forms;

namespace cyrovo.Tools
{
    /// <summary>
    /// Utility để tự động cài đặt chứng chỉ cho mỗi user
    /// </summary>
    internal static class CertificateInstaller
    {
        /// <summary>
        /// Matching uses String.Contains, so every certificate with this text anywhere in its
        /// subject is found, replaced or removed, whatever its issuer.
        /// </summary>
        private const string CertificateSubjectContains = "CyroVo Digital Signature";
        /// <summary>
        /// Added to notBefore, not to the current time, so a certificate expires one day short of
        /// ten years from the moment it is created.
        /// </summary>
        private const int CertificateValidityYears = 10; // 10 năm
        private const int KeySizeInBits = 2048;

        /// <summary>
        /// Tự động tạo và cài đặt chứng chỉ cho user hiện tại
        /// </summary>
        public static bool InstallCertificate(bool showMessages = true)
        {
            // Returns true whenever a usable certificate is left in place. That covers a new
            // install, the user declining to replace an existing certificate, and silent mode
            // finding one already present. It returns false only when generation or every store
            // install fails.
            try
            {
                // Kiểm tra xem đã có chứng chỉ chưa
                X509Certificate2 existingCert = FindExistingCertificate();
                if (existingCert != null)
                {
                    if (showMessages)
                    {
                        var confirmRecreate = UiHelper.ShowWarningYesNo(
                            $"CẢNH BÁO: Bạn đã có chứng chỉ CyroVo!\n\n" +
                            $"Chứng chỉ hiện tại:\n" +
                            $"  - Subject: {existingCert.Subject}\n" +
                            $"  - Thumbprint: {existingCert.Thumbprint.Substring(0, 16)}...\n" +
                            $"  - Hết hạn: {existingCert.NotAfter:dd/MM/yyyy}\n\n" +
                            $"NẾU TẠO CHỨNG CHỈ MỚI:\n" +
                            $"  - Tất cả file đã ký bằng chứng chỉ cũ sẽ KHÔNG CÒN HỢP LỆ\n" +
                            $"  - Bạn cần ký lại các file đó bằng chứng chỉ mới\n\n" +
                            $"Bạn có chắc chắn muốn tạo chứng chỉ mới không?",
                            "Cảnh báo"
                        );

                        if (confirmRecreate != DialogResult.Yes)
                        {
                            // A cancel returns true, so callers cannot tell it apart from a
                            // successful install.
                            return true; // User cancelled
                        }
                    }
                    else
                    {
                        return true; // Silent mode: không tạo lại nếu đã có
                    }
                }

                // Generate new certificate
                var newCert = GenerateUserCertificate();
                if (newCert == null)
                {
                    if (showMessages)
                    {
                        UiHelper.ShowError("Không thể tạo chứng chỉ mới.\n\nVui lòng thử lại hoặc liên hệ hỗ trợ.", "Lỗi");
                    }
                    return false;
                }

                // Install to LocalMachine if admin, otherwise CurrentUser
                bool installed = false;

                // An administrator tries LocalMachine first. If that throws, installed stays false
                // and the code below retries in CurrentUser.
                if (IsAdministrator())
                {
                    // Try installing to LocalMachine (applies to all users)
                    installed = InstallToStore(newCert, StoreLocation.LocalMachine, showMessages);
                }

                // Also reached by every non-administrator, because installed was never set.
                if (!installed)
                {
                    // Install to CurrentUser
                    bool success = InstallToStore(newCert, StoreLocation.CurrentUser, showMessages);

                    if (!success)
                    {
                        if (showMessages)
                        {
                            UiHelper.ShowError("Không thể cài đặt chứng chỉ vào bất kỳ store nào.", "Lỗi");
                        }
                        return false;
                    }
                }

                // Save certificate backup for rollback
                SaveCertificateToBackup(newCert);

                // The backup above is written after either store succeeds. A backup failure is
                // swallowed and does not change this result.
                if (showMessages)
                {
                    // installed is true only for a LocalMachine install. The CurrentUser path
                    // leaves it false, which is why false is shown here as CurrentUser.
                    string location = installed ? "LocalMachine" : "CurrentUser";
                    UiHelper.ShowInfo(
                        $"Tạo chứng chỉ thành công!\n\n" +
                        $"Thông tin chứng chỉ:\n" +
                        $"  - Subject: {newCert.Subject}\n" +
                        $"  - Thumbprint: {newCert.Thumbprint}\n" +
                        $"  - Vị trí: {location}\\My\n" +
                        $"  - Hết hạn: {newCert.NotAfter:dd/MM/yyyy}\n\n" +
                        $"Bây giờ bạn có thể sử dụng tính năng ký số tài liệu.",
                        "Thành công"
                    );
                }

                return true;
            }
            catch (Exception ex)
            {
                if (showMessages)
                {
                    UiHelper.ShowError($"Lỗi khi tạo chứng chỉ:\n{ex.Message}", "Lỗi");
                }
                return false;
            }
        }

        #region Certificate Generation

        /// <summary>
        /// Tạo self-signed certificate cho user
        /// </summary>
        private static X509Certificate2 GenerateUserCertificate()
        {
            // Any exception, from key creation through the PFX round trip, is turned into null.
            // InstallCertificate reports null as a generation failure.
            try
            {
                // Tạo subject name với username và machine name
                string userName = Environment.UserName;
                string machineName = Environment.MachineName;
                // The CN starts with the marker text, which is how FindInStore and the removal
                // loops recognise this certificate later.
                string subjectName = $"CN=CyroVo Digital Signature - {userName}@{machineName}, O=CyroVo User Certificate, C=VN";

                // Tạo RSA key pair
                using (RSA rsa = RSA.Create(KeySizeInBits))
                {
                    // Tạo certificate request
                    var request = new CertificateRequest(
                        subjectName,
                        rsa,
                        HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1);

                    // Add extensions
                    request.CertificateExtensions.Add(
                        new X509KeyUsageExtension(
                            X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature,
                            critical: true));

                    // Marked non-critical, so software that does not understand this usage
                    // extension can still accept the certificate.
                    request.CertificateExtensions.Add(
                        new X509EnhancedKeyUsageExtension(
                            new OidCollection { new Oid("1.3.6.1.4.1.311.10.3.12") }, // Document Signing OID
                            critical: false));

                    // Declares an end-entity certificate that cannot act as a CA.
                    // pathLengthConstraint is ignored because hasPathLengthConstraint is false.
                    request.CertificateExtensions.Add(
                        new X509BasicConstraintsExtension(
                            certificateAuthority: false,
                            hasPathLengthConstraint: false,
                            pathLengthConstraint: 0,
                            critical: true));

                    // Create self-signed certificate (valid from yesterday to tránh false INVALID do NotBefore)
                    var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
                    // Example: created at 10:00 UTC on day D, the certificate is valid from 10:00
                    // on day D-1 until 10:00 on day D-1 ten years later.
                    var notAfter = notBefore.AddYears(CertificateValidityYears);

                    // The certificate is exported to PFX and imported again so that its private
                    // key gets PersistKeySet and Exportable storage, and can later be exported
                    // again for the backup. The first instance is disposed when the using block
                    // ends, and only the reimported copy is returned.
                    using (X509Certificate2 cert = request.CreateSelfSigned(notBefore, notAfter))
                    {
                        // Export với password
                        byte[] pfxData = cert.Export(X509ContentType.Pfx, GetCertificatePassword());

                        // Reimport với flags phù hợp
                        // An administrator's certificate goes to LocalMachine, so its key goes to
                        // the machine's key store, where the other users' processes find it.
                        return new X509Certificate2(
                            pfxData,
                            GetCertificatePassword(),
                            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet |
                            (IsAdministrator() ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.DefaultKeySet));
                    }
                }
            }
            catch
            {
                // Swallowing the exception here hides the cause; the caller only sees that
                // generation failed.
                return null;
            }
        }

        /// <summary>
        /// Lưu backup certificate (đã mã hóa) để rollback nếu cần
        /// </summary>
        private static void SaveCertificateToBackup(X509Certificate2 cert)
        {
            // Two layers protect the data: the PFX export uses the certificate password, and
            // CryptoHelper.Encrypt then encrypts the result again. RestoreFromBackup must undo
            // these in reverse order with the same passwords. Each new install overwrites the
            // single backup file.
            try
            {
                string backupPath = GetCertificateBackupPath();

                // Export certificate
                byte[] certData = cert.Export(X509ContentType.Pfx, GetCertificatePassword());

                // Mã hóa certificate data
                byte[] encryptedData = CryptoHelper.Encrypt(certData, CryptoHelper.GetObfuscatedPassword());

                // Lưu file
                File.WriteAllBytes(backupPath, encryptedData);
            }
            catch
            {
                // Backup không quan trọng, bỏ qua lỗi
            }
        }

        /// <summary>
        /// Khôi phục certificate từ backup (nếu cần rollback)
        /// </summary>
        public static bool RestoreFromBackup(bool showMessages = true)
        {
            // Restores only when FindInStore finds no currently valid marker certificate in either
            // store, so an expired certificate still in a store does not block a restore.
            try
            {
                // Check xem đã có certificate chưa
                X509Certificate2 existingCert = FindExistingCertificate();
                if (existingCert != null)
                {
                    if (showMessages)
                    {
                        UiHelper.ShowInfo("Chứng chỉ đã tồn tại trong store.\nKhông cần khôi phục từ backup.", "Thông báo");
                    }
                    // True here means a valid certificate already exists, not that anything was
                    // restored.
                    return true;
                }

                string backupPath = GetCertificateBackupPath();
                if (!File.Exists(backupPath))
                {
                    if (showMessages)
                    {
                        UiHelper.ShowWarning("Không tìm thấy file backup chứng chỉ.\n\nBạn cần tạo chứng chỉ mới.", "Cảnh báo");
                    }
                    return false;
                }

                // Đọc encrypted data
                byte[] encryptedData = File.ReadAllBytes(backupPath);

                // Giải mã
                byte[] certData = CryptoHelper.Decrypt(encryptedData, CryptoHelper.GetObfuscatedPassword());

                // Import certificate
                var restoredCert = new X509Certificate2(
                    certData,
                    GetCertificatePassword(),
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet |
                    (IsAdministrator() ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.DefaultKeySet));

                // Cài lại vào store
                bool installed = false;
                // Same store order as InstallCertificate. The key storage flags above also depend
                // on IsAdministrator, matching where the certificate is placed.
                if (IsAdministrator())
                {
                    installed = InstallToStore(restoredCert, StoreLocation.LocalMachine, showMessages);
                }

                if (!installed)
                {
                    installed = InstallToStore(restoredCert, StoreLocation.CurrentUser, showMessages);
                }

                if (installed && showMessages)
                {
                    UiHelper.ShowInfo(
                        $"Khôi phục chứng chỉ từ backup thành công!\n\n" +
                        $"Thumbprint: {restoredCert.Thumbprint}",
                        "Thành công"
                    );
                }

                // If both stores fail, this returns false with no error dialog. The only message
                // in that case is the LocalMachine warning from InstallToStore, shown to
                // administrators.
                return installed;
            }
            catch (Exception ex)
            {
                if (showMessages)
                {
                    UiHelper.ShowError($"Lỗi khi khôi phục chứng chỉ:\n{ex.Message}", "Lỗi");
                }
                return false;
            }
        }

        /// <summary>
        /// Gỡ cài đặt certificate (nếu cần)
        /// </summary>
        public static bool UninstallCertificate(bool showMessages = true)
        {
            // Removal runs whether or not a certificate is currently valid, so expired CyroVo
            // certificates are removed too.
            int removedCount = 0;

            // Remove from LocalMachine
            if (IsAdministrator())
            {
                // Only administrators search LocalMachine; for anyone else, certificates there are
                // neither counted nor removed.
                removedCount += RemoveFromStore(StoreLocation.LocalMachine);
            }

            // Remove from CurrentUser
            removedCount += RemoveFromStore(StoreLocation.CurrentUser);

            if (showMessages)
            {
                if (removedCount > 0)
                {
                    UiHelper.ShowInfo($"Đã gỡ {removedCount} chứng chỉ CyroVo.", "Thành công");
                }
                else
                {
                    UiHelper.ShowInfo("Không tìm thấy chứng chỉ CyroVo nào để gỡ.", "Thông báo");
                }
            }

            // Returns true only when at least one certificate was actually removed. Store open
            // failures count as zero.
            return removedCount > 0;
        }

        /// <summary>
        /// Hiển thị thông tin certificate của user
        /// </summary>
        public static void ShowCertificateInfo()
        {
            // Shows the certificate that FindExistingCertificate picks, which is a currently valid
            // one and the newer one when both stores hold one.
            X509Certificate2 cert = FindExistingCertificate();

            if (cert == null)
            {
                UiHelper.ShowWarning("Không tìm thấy chứng chỉ CyroVo.\n\n" +
                    "Vui lòng tạo chứng chỉ trước khi sử dụng tính năng ký số.", "Cảnh báo");
                return;
            }

            // Shows LocalMachine when the certificate FindExistingCertificate picked is the one there.
            string storeLocation = FindInStore(StoreLocation.LocalMachine)?.Thumbprint == cert.Thumbprint ? "LocalMachine" : "CurrentUser";

            // Validity times are formatted from NotBefore/NotAfter, which X509Certificate2 reports
            // in local time.
            string info = $"THÔNG TIN CHỨNG CHỈ CỦA BẠN\n\n" +
                $"Subject: {cert.Subject}\n\n" +
                $"Thumbprint: {cert.Thumbprint}\n\n" +
                $"Có hiệu lực từ: {cert.NotBefore:dd/MM/yyyy HH:mm}\n" +
                $"Hết hạn: {cert.NotAfter:dd/MM/yyyy HH:mm}\n\n" +
                $"Vị trí: {storeLocation}\\My\n" +
                $"Có Private Key: {(cert.HasPrivateKey ? "Có" : "Không")}\n" +
                $"Thuật toán: {cert.SignatureAlgorithm.FriendlyName}";

            UiHelper.ShowInfo(info, "Thông tin chứng chỉ");
        }

        #endregion

        #region Public Helpers

        /// <summary>
        /// Kiểm tra xem user có valid certificate không
        /// </summary>
        public static bool HasValidCertificate()
        {
            // Valid here only means a marker certificate whose validity window includes the
            // current time. Chain trust and revocation are not checked.
            return FindExistingCertificate() != null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cài đặt certificate vào store
        /// </summary>
        private static bool InstallToStore(X509Certificate2 cert, StoreLocation location, bool showMessages)
        {
            // First removes every marker certificate from this store, then adds the new one. Any
            // exception while opening the store or adding returns false, so the caller can try the
            // next store.
            try
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadWrite);

                    // Xóa các certificate CyroVo cũ trước
                    foreach (var oldCert in store.Certificates)
                    {
                        // Removal failures are ignored, so an older marker certificate can remain
                        // next to the new one. FindInStore then returns whichever valid one it
                        // enumerates first.
                        if (oldCert.Subject.Contains(CertificateSubjectContains))
                        {
                            try
                            {
                                store.Remove(oldCert);
                            }
                            catch
                            {
                                // Ignore if can't remove
                            }
                        }
                    }

                    // Add mới
                    store.Add(cert);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The warning is limited to LocalMachine because callers follow that failure with
                // a CurrentUser attempt, and a CurrentUser failure is reported by the caller.
                if (showMessages && location == StoreLocation.LocalMachine)
                {
                    UiHelper.ShowWarning(
                        $"Không thể cài vào LocalMachine (cần quyền Admin).\n" +
                        $"Đang thử cài vào CurrentUser...\n\n" +
                        $"Chi tiết: {ex.Message}",
                        "Cảnh báo"
                    );
                }
                return false;
            }
        }

        /// <summary>
        /// Xóa certificate khỏi store
        /// </summary>
        private static int RemoveFromStore(StoreLocation location)
        {
            // Counts only successful removals. A store that cannot be opened for writing
            // contributes 0 without any message.
            int removedCount = 0;

            try
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadWrite);

                    foreach (var cert in store.Certificates)
                    {
                        // No date check here, unlike FindInStore, so expired marker certificates
                        // are removed as well.
                        if (cert.Subject.Contains(CertificateSubjectContains))
                        {
                            try
                            {
                                store.Remove(cert);
                                removedCount++;
                            }
                            catch
                            {
                                // Continue
                            }
                        }
                    }
                }
            }
            catch
            {
                // Continue
            }

            return removedCount;
        }

        /// <summary>
        /// Tìm certificate đã tồn tại trong store (LocalMachine ưu tiên, rồi CurrentUser)
        /// </summary>
        public static X509Certificate2 FindExistingCertificate()
        {
            // Ưu tiên LocalMachine, unless CurrentUser holds a newer one: a certificate re-created
            // without elevation goes there while the old one stays in LocalMachine.
            X509Certificate2 cert = FindInStore(StoreLocation.LocalMachine);
            // Example: LocalMachine holds a certificate made in year N and CurrentUser one made in
            // year N+1. The user certificate has the later NotBefore, so it is returned. On equal
            // NotBefore, LocalMachine wins.
            X509Certificate2 userCert = FindInStore(StoreLocation.CurrentUser);
            if (cert != null && (userCert == null || userCert.NotBefore <= cert.NotBefore))
                return cert;

            // Fallback to CurrentUser
            return userCert;
        }

        /// <summary>
        /// Returns the first marker certificate in store enumeration order that is currently valid,
        /// or null. Errors opening or reading the store also yield null.
        /// </summary>
        private static X509Certificate2 FindInStore(StoreLocation location)
        {
            try
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    // Read-only access is enough for lookup, so a user without write rights to
                    // LocalMachine can still find a certificate there.
                    store.Open(OpenFlags.ReadOnly);

                    foreach (var cert in store.Certificates)
                    {
                        if (cert.Subject.Contains(CertificateSubjectContains))
                        {
                            // Check certificate validity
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
                // Continue
            }

            return null;
        }

        /// <summary>
        /// Kiểm tra quyền Administrator
        /// </summary>
        private static bool IsAdministrator()
        {
            // Checks whether the current process token is in the Administrators role. Any
            // exception is treated as not administrator, which sends installs to CurrentUser.
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    var principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The same password must be used to export and to import a PFX. Generation, backup and
        /// restore all take it from here so the three stay consistent.
        /// </summary>
        private static string GetCertificatePassword()
        {
            return CryptoHelper.GetObfuscatedPassword();
        }

        /// <summary>
        /// Creates the cyrovo folder under roaming AppData on each call if it is missing, so
        /// SaveCertificateToBackup can write without checking first. RestoreFromBackup may
        /// therefore create an empty folder.
        /// </summary>
        private static string GetCertificateBackupPath()
        {
            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "cyrovo");

            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            return Path.Combine(appDataPath, "cyrovo_cert.enc");
        }

        #endregion
    }
}
