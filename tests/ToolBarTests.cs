using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Evneno.CountryKit.Gas.Tests
{
    public class ToolBarTests
    {
        [Fact]
        public void HostsLicenceAnswerIsHandedOn()
        {
            // A plug-in built with no arguments is expected to report that no licence is
            // available.
            Assert.False(new DocumentPlugIn().LicenseAvailable());
        }

        [Fact]
        public void GasDocumentGetsBothButtonsOnTheKitsToolBar()
        {
            // The version string is padded with spaces, so this test requires the document to
            // treat it as 2.8.2; the other two arguments are passed as null.
            using (CGasDocument document = new CGasDocument(" 2.8.2 ", null, null))
            {
                Topobase.Forms.ToolBar toolBar = document.Window.Controls.OfType<Topobase.Forms.ToolBar>().Single();
                Assert.Equal("Evneno CountryKit - Gas", toolBar.Name);
                // xUnit compares the two sequences in order, so Delete must come before Populate
                // and no other item may be on the toolbar.
                Assert.Equal(new ToolStripItem[] { document.PlugIn.m_ckTBarBtHydraulicDelete, document.PlugIn.m_ckTBarBtHydraulicPopulate },
                             toolBar.Items.Cast<ToolStripItem>());
                Assert.Equal("Delete", document.PlugIn.m_ckTBarBtHydraulicDelete.Text);
                Assert.Equal("Clean the hydraulic model", document.PlugIn.m_ckTBarBtHydraulicDelete.ToolTipText);
                Assert.Equal("Add", document.PlugIn.m_ckTBarBtHydraulicPopulate.Text);
                Assert.Equal("Build the hydraulic model", document.PlugIn.m_ckTBarBtHydraulicPopulate.ToolTipText);
            }
        }

        [Fact]
        public void OtherDocumentGetsNoButtons()
        {
            // With version 2.8.1 the window must hold no ToolBar control at all.
            using (CGasDocument document = new CGasDocument("2.8.1", null, null))
                Assert.Empty(document.Window.Controls.OfType<Topobase.Forms.ToolBar>());
        }
    }
}
