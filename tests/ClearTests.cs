/*
 * Tests the toolbar button that clears the hydraulic model. With a model filled in, answering yes
 * must empty the node and section tables and keep every fitting, pipe and point row, with its
 * hydraulic link set to NULL. Answering no must change nothing and open no progress form.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Evneno.CountryKit.Gas.Tests
{
    public class ClearTests
    {
        /// <summary>
        /// A model of two nodes, two sections, two linked rows in each fitting table, two linked
        /// pipes and a point.
        /// </summary>
        private static void FillModel(CGasDocument document)
        {
            // FIDs 101 and 102 are the nodes that the fittings point to; 201 and 202 are the
            // sections that the pipes point to.
            document.Execute("INSERT INTO GA_HYDRAULIC_KNOT (FID, NAME_NUMBER) VALUES (@p0, @p1), (@p2, @p3)", 101, 1001, 102, 1002);
            document.Execute("INSERT INTO GA_HYDRAULIC_SECTION (FID, NAME_NUMBER, FROM_HYDRAULIC_KNOT) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5)",
                             201, 2001, 101, 202, 2002, 102);
            long fid = 4001;
            // The fid++ arguments run left to right and carry over between tables, so GA_VALVE
            // gets 4001 and 4002, the next table 4003 and 4004, and so on up to 4018; each pair is
            // linked to nodes 101 and 102.
            foreach (string table in CGasDocument.FittingTables)
                document.Execute("INSERT INTO " + table + " (FID, FID_HYDRAULIC_KNOT) VALUES (@p0, @p1), (@p2, @p3)", fid++, 101, fid++, 102);
            document.Execute("INSERT INTO GA_PIPE (FID, FID_HYDRAULIC_SECTION, DIAMETER_OUTSIDE) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5)",
                             2001, 201, 110, 2002, 202, 63);
            // The point refers to valve 4001 through FID_ATTR, a link that the clear must leave
            // alone.
            document.Execute("INSERT INTO GA_POINT (FID, FID_ATTR) VALUES (@p0, @p1)", 1001, 4001);
        }

        [Fact]
        public void YesClearsTheModelAndUnlinksFittingsAndPipes()
        {
            using (CGasDocument document = new CGasDocument("2.8.2", 1, FillModel))
            {
                document.Click(document.PlugIn.m_ckTBarBtHydraulicDelete, DialogResult.Yes);

                Assert.Equal(new[] { "Delete every hydraulic section and node and unlink the fittings and pipes?" }, document.Messages);
                Assert.Equal(new[] { "0" }, document.Rows("SELECT COUNT(*) FROM GA_HYDRAULIC_KNOT"));
                Assert.Equal(new[] { "0" }, document.Rows("SELECT COUNT(*) FROM GA_HYDRAULIC_SECTION"));
                // COUNT(FID_HYDRAULIC_KNOT) skips NULLs, so 2|0 means both rows stay and both
                // links are NULL.
                foreach (string table in CGasDocument.FittingTables)
                    Assert.Equal(new[] { "2|0" }, document.Rows("SELECT COUNT(*), COUNT(FID_HYDRAULIC_KNOT) FROM " + table));
                Assert.Equal(new[] { "2001|NULL|110", "2002|NULL|63" },
                             document.Rows("SELECT FID, FID_HYDRAULIC_SECTION, DIAMETER_OUTSIDE FROM GA_PIPE ORDER BY FID"));
                Assert.Equal(new[] { "1001|4001" }, document.Rows("SELECT FID, FID_ATTR FROM GA_POINT"));
                Assert.Equal("Operation completed successfully", document.Progress.lbState.Text);
                // After a success the progress form stays shown, with its final text.
                Assert.True(document.Progress.Visible);
            }
        }

        [Fact]
        public void NoChangesNothingAndOpensNoProgress()
        {
            using (CGasDocument document = new CGasDocument("2.8.2", 1, FillModel))
            {
                document.Click(document.PlugIn.m_ckTBarBtHydraulicDelete, DialogResult.No);

                Assert.Single(document.Messages);
                // Answering no ends the job before any progress form opens.
                Assert.Null(document.Progress);
                Assert.Equal(new[] { "2" }, document.Rows("SELECT COUNT(*) FROM GA_HYDRAULIC_KNOT"));
                Assert.Equal(new[] { "2" }, document.Rows("SELECT COUNT(*) FROM GA_HYDRAULIC_SECTION"));
                // GA_SOURCE and GA_PIPE serve as samples: each still holds two links.
                Assert.Equal(new[] { "2" }, document.Rows("SELECT COUNT(FID_HYDRAULIC_KNOT) FROM GA_SOURCE"));
                Assert.Equal(new[] { "2" }, document.Rows("SELECT COUNT(FID_HYDRAULIC_SECTION) FROM GA_PIPE"));
            }
        }
    }
}
