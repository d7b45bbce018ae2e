/*
 * Walks a workbook through certificate install, signing, and verification after save and reopen.
 * It then checks three ways verification must fail: a signature made with another key, a changed
 * cell, and a signing certificate removed from the machine. Dialog text and the ribbon badge label
 * are read after each step. The finally block uninstalls the certificate whatever the outcome.
 */
using System;
using System.Security.Cryptography;
using cyrovo.Helpers;
using cyrovo.Models;
using cyrovo.Services;
using cyrovo.Tools;
using Xunit;

namespace cyrovo.Tests
{
    public class SignatureTests
    {
        [Fact]
        public void SignedWorkbookVerifiesUntilACellChanges()
        {
            using (var s = new Session())
            {
                string unsigned = s.Build("chua-ky", null, wb => Session.Rows(wb, "A", new object[] { "x" }));
                string path = s.Build("bang", null, wb => Session.Rows(wb, "Lương", new object[] { "Mã", "Lương" }, new object[] { "NV01", 8000000 }, new object[] { "NV02", 7500000 }));
                s.Start(unsigned, path);
                try
                {
                    s.AddIn.InstallCertificate();
                    Assert.StartsWith("Thành công: Tạo chứng chỉ thành công!", s.Dialogs.Last);

                    s.AddIn.SignActiveWorkbook();
                    Assert.StartsWith("Ký tài liệu: Đã ký số tài liệu thành công.", s.Dialogs.Last);
                    Assert.Equal("Chữ ký hợp lệ", s.Ribbon.btnSignatureBadge.Label);

                    s.Book.Save();
                    s.Book.Close();
                    s.Open(path);
                    // Verification runs on the reopened file, so the signature survives a
                    // save-and-close round trip. The true argument is the form that ends in a
                    // dialog, as the next assertion reads.
                    Assert.Equal(SignatureStatus.Valid, s.AddIn.VerifyActiveWorkbookSignature(true));
                    Assert.StartsWith("Xác thực chữ ký: Chữ ký số hợp lệ.", s.Dialogs.Last);

                    s.AddIn.ShowSignatureInfo();
                    Assert.Contains("Người ký: " + Environment.UserName, s.Dialogs.Last);
                    Assert.Contains("Trạng thái: Hợp lệ", s.Dialogs.Last);

                    // Same content, signed with another key: refused through the public key it carries.
                    var service = new DigitalSignatureService();
                    // Keeps the signed content hash but replaces the signature with one made over
                    // the same hash bytes by a fresh 2048-bit key, using SHA-256 and PKCS#1
                    // padding.
                    SignatureInfo info = service.GetSignatureInfo(s.Book);
                    using (RSA other = RSA.Create(2048))
                        info.Signature = Convert.ToBase64String(other.SignData(CryptoHelper.FromHexString(info.ContentHash), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                    // With no thumbprint, the verifier cannot look up the installed certificate
                    // and has only what the XML carries.
                    info.CertificateThumbprint = null;
                    // The old signature is removed before the forged XML is added, so it does not
                    // remain beside the forged part.
                    service.RemoveSignature(s.Book);
                    s.Book.CustomXMLParts.Add(info.ToXml());
                    Assert.Equal(SignatureStatus.Invalid, s.AddIn.VerifyActiveWorkbookSignature(false));

                    // Queues Yes for the yes/no prompt that signing raises; the workbook already
                    // carries a signature at this point.
                    s.Dialogs.YesNo.Enqueue(System.Windows.Forms.DialogResult.Yes);
                    s.AddIn.SignActiveWorkbook();
                    Assert.Equal(SignatureStatus.Valid, s.AddIn.VerifyActiveWorkbookSignature(false));
                    // B3 is part of the signed content, so changing it after signing must make the
                    // next check fail and switch the badge label.
                    s.Sheet("Lương").Cells[3, 2].Value2 = 9000000;
                    Assert.Equal(SignatureStatus.Invalid, s.AddIn.VerifyActiveWorkbookSignature(true));
                    Assert.Equal("Chữ ký không hợp lệ", s.Ribbon.btnSignatureBadge.Label);
                    Assert.StartsWith("Xác thực chữ ký: Chữ ký số không hợp lệ!", s.Dialogs.Last);

                    // Signed with a certificate this machine does not hold: the one the workbook carries is not trusted.
                    s.Dialogs.YesNo.Enqueue(System.Windows.Forms.DialogResult.Yes);
                    s.AddIn.SignActiveWorkbook();
                    CertificateInstaller.UninstallCertificate(false);
                    Assert.Equal(SignatureStatus.Invalid, s.AddIn.VerifyActiveWorkbookSignature(false));

                    s.Open(unsigned);
                    Assert.Equal(SignatureStatus.None, s.AddIn.VerifyActiveWorkbookSignature(true));
                    Assert.Equal("Chưa ký số", s.Ribbon.btnSignatureBadge.Label);
                    s.AddIn.ShowSignatureInfo();
                    Assert.Equal("Thông tin chữ ký: Tài liệu chưa được ký số.", s.Dialogs.Last);
                }
                finally
                {
                    // Runs even when an assertion fails, so the certificate does not stay
                    // installed for later tests.
                    CertificateInstaller.UninstallCertificate(false);
                }
            }
        }
    }
}
