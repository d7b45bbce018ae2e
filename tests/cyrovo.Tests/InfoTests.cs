/*
 * Checks the version dialog and the changelog text against the add-in assembly's own informational
 * version, reading the recorded dialog text from Session.
 */
using System.Reflection;
using cyrovo.Forms;
using Xunit;

namespace cyrovo.Tests
{
    public class InfoTests
    {
        /// <summary>
        /// Read once from the ThisAddIn assembly, so every expected string follows the version the
        /// build stamps.
        /// </summary>
        private static readonly string Version = typeof(ThisAddIn).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        [Fact]
        public void VersionInfoShowsNameVersionBuildAndExpiryDates()
        {
            using (var s = new Session())
            {
                VersionInfoForm.ShowVersionInfo(null, Version);

                Assert.Equal($"Thông tin Add-in: CyroVo\n\nPhiên bản: {Version}\nNgày build: 28/09/2025\nNgày hết hạn: 15/05/2026 | OK", s.Dialogs.Last);
            }
        }

        [Fact]
        public void ChangelogShowsTheSectionOfTheAddInsVersion()
        {
            using (var s = new Session())
            {
                string changelog = ChangelogForm.LoadChangelogContent(Version);
                // Line endings are normalized first, so the section heading matches whether the
                // content uses CRLF or LF.
                Assert.StartsWith("## " + Version + "\n", changelog.Replace("\r\n", "\n"));
                Assert.Contains("Tổng hợp vi phạm", changelog);

                ChangelogForm.Show(Version, changelog);

                Assert.StartsWith($"Changelog - phiên bản {Version}: ", s.Dialogs.Last);
                Assert.Contains("Gộp sheet FL/SC", s.Dialogs.Last);
            }
        }
    }
}
