/*
 * Opens a workbook with the ribbon's Load running, then checks that the add-in ends disabled, with
 * each of its 19 ribbon buttons off and no dialog shown.
 */
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using Xunit;

namespace cyrovo.Tests
{
    public class StartTests
    {
        [Fact]
        public void RibbonLoadAfterExpiryDisablesEveryButton()
        {
            using (var s = new Session())
            {
                s.Start(s.Build("week", "rvnm", wb => Session.Rows(wb, "Thứ 2", new object[] { "STT" })));

                Assert.True(s.AddIn.IsDisabled);
                // Collects items from every group of every tab; only RibbonButton items are
                // counted.
                var buttons = s.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().ToList();
                Assert.Equal(19, buttons.Count);
                Assert.All(buttons, b => Assert.False(b.Enabled));
                Assert.Empty(s.Dialogs.Seen);
            }
        }
    }
}
