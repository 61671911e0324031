/*
 * Tests the toolbar button that builds the hydraulic model from the points, pipes, lines and
 * connections. One test traces a small network into nodes and sections, then runs the button again
 * to show that no rows are added. Another shows that a WA topology that is not initialized stops
 * the job before any progress form opens or any row changes. The last shows that a malformed date
 * ends the job with an exception text, a failed state and no sections.
 */
using System.Windows.Forms;
using Xunit;

namespace Evneno.CountryKit.Gas.Tests
{
    public class RebuildTests
    {
        /// <summary>
        /// The expected rows match NAME_NUMBER to the FIDs of the points that the nodes come from.
        /// </summary>
        private const string Nodes =
            "SELECT NAME_NUMBER, ID_KNOT_TYPE, DATE_MODIFICATION, ST_AsText(GEOM) FROM GA_HYDRAULIC_KNOT ORDER BY NAME_NUMBER";
        /// <summary>
        /// Each section is joined to its from and to nodes, so its ends show as node numbers; the
        /// LEFT JOIN keeps a section with no ends, such as the one for pipe 2003.
        /// </summary>
        private const string Sections =
            "SELECT s.NAME_NUMBER, s.REFERENCE_LENGTH, s.REFERENCE_DIAMETER, s.DATE_MODIFICATION, f.NAME_NUMBER, t.NAME_NUMBER " +
            "FROM GA_HYDRAULIC_SECTION s LEFT JOIN GA_HYDRAULIC_KNOT f ON f.FID = s.FROM_HYDRAULIC_KNOT " +
            "LEFT JOIN GA_HYDRAULIC_KNOT t ON t.FID = s.TO_HYDRAULIC_KNOT ORDER BY s.NAME_NUMBER";

        /// <summary>
        /// Three points (1001 dated, 1002 without a date, 1003 dated and carrying valve 4001), pipe
        /// 2001 of lines 12.5 and 7.5, pipe 2002 of a line 30 without a diameter, pipe 2003 without
        /// lines, connections both ways with FLOW 1 and 2, and a node and a section that nothing
        /// refers to.
        /// </summary>
        private static void FillNetwork(CGasDocument document)
        {
            const string point = "INSERT INTO GA_POINT (FID, FID_ATTR, GEOM, DATE_MODIFICATION) VALUES (@p0, @p1, ST_GeomFromText(@p2), @p3)";
            document.Execute(point, 1001, null, "POINT(0 0)", "2015-03-12");
            document.Execute(point, 1002, null, "POINT(10 0)", null);
            document.Execute(point, 1003, 4001, "POINT(20 0)", "2016-01-02");
            document.Execute("INSERT INTO GA_VALVE (FID) VALUES (@p0)", 4001);
            const string pipe = "INSERT INTO GA_PIPE (FID, DIAMETER_OUTSIDE, DATE_MODIFICATION) VALUES (@p0, @p1, @p2)";
            document.Execute(pipe, 2001, 110, "2020-05-01");
            document.Execute(pipe, 2002, null, null);
            document.Execute(pipe, 2003, 63, null);
            const string line = "INSERT INTO GA_LINE (FID, FID_ATTR, LENGTH) VALUES (@p0, @p1, @p2)";
            document.Execute(line, 3001, 2001, 12.5);
            document.Execute(line, 3002, 2001, 7.5);
            document.Execute(line, 3003, 2002, 30);
            const string connection = "INSERT INTO GA_CONN (FID_FROM, F_CLASS_ID_FROM, FID_TO, F_CLASS_ID_TO, FLOW) VALUES (@p0, @p1, @p2, @p3, @p4)";
            // In the expected rows FLOW 1 marks a section's start and FLOW 2 its end, whichever
            // way a row is written: 3003 to 1002 with FLOW 1, and 1003 to 3003 with FLOW 2, give
            // section 2002 running from 1002 to 1003.
            document.Execute(connection, 1001, 22, 3001, 23, 1);
            document.Execute(connection, 3002, 23, 1002, 22, 2);
            document.Execute(connection, 3003, 23, 1002, 22, 1);
            document.Execute(connection, 1003, 22, 3003, 23, 2);
            // Nothing links to these rows, and 9999 does not appear among the rebuilt nodes or
            // sections.
            document.Execute("INSERT INTO GA_HYDRAULIC_KNOT (NAME_NUMBER) VALUES (@p0)", 9999);
            document.Execute("INSERT INTO GA_HYDRAULIC_SECTION (NAME_NUMBER) VALUES (@p0)", 9999);
        }

        [Fact]
        public void RebuildMakesTheModelAndASecondRunAddsNothing()
        {
            using (CGasDocument document = new CGasDocument("2.8.2", 1, FillNetwork))
            {
                document.Click(document.PlugIn.m_ckTBarBtHydraulicPopulate, DialogResult.Yes);

                Assert.Equal(new[] { "Build the hydraulic model from the network?" }, document.Messages);
                Assert.Equal(new[] { "1001|1|2015-03-12|POINT(0 0)", "1002|1|NULL|POINT(10 0)", "1003|1|2016-01-02|POINT(20 0)" },
                             document.Rows(Nodes));
                // Valve 4001 sits on point 1003 through FID_ATTR, so it is linked to node 1003.
                Assert.Equal(new[] { "1003" }, document.Rows("SELECT k.NAME_NUMBER FROM GA_VALVE v JOIN GA_HYDRAULIC_KNOT k ON k.FID = v.FID_HYDRAULIC_KNOT"));
                // Length 20 is 12.5 + 7.5 from the two lines of pipe 2001. Pipe 2002 has no
                // diameter and gets 0. Pipe 2003 has no lines, so its length and both ends are
                // NULL. The section dates come from the pipes.
                Assert.Equal(new[] { "2001|20|110|2020-05-01|1001|1002", "2002|30|0|NULL|1002|1003", "2003|NULL|63|NULL|NULL|NULL" },
                             document.Rows(Sections));
                Assert.Equal(new[] { "2001", "2002", "2003" },
                             document.Rows("SELECT s.NAME_NUMBER FROM GA_PIPE p JOIN GA_HYDRAULIC_SECTION s ON s.FID = p.FID_HYDRAULIC_SECTION ORDER BY p.FID"));
                Assert.Equal("Operation completed successfully", document.Progress.lbState.Text);
                // The bar ends at 23, one step for each step of the job, and equals its maximum.
                Assert.Equal(23, document.Progress.pBar.Value);
                Assert.Equal(document.Progress.pBar.Maximum, document.Progress.pBar.Value);

                string fids = string.Join(",", document.Rows("SELECT FID FROM GA_HYDRAULIC_KNOT UNION ALL SELECT FID FROM GA_HYDRAULIC_SECTION"));
                // Closing the first run's form leaves Progress to find only the form of the second
                // run.
                document.Progress.Close();
                document.Click(document.PlugIn.m_ckTBarBtHydraulicPopulate, DialogResult.Yes);

                // The same FIDs in the same order show that the second run keeps the rows rather
                // than adding or recreating them.
                Assert.Equal(fids, string.Join(",", document.Rows("SELECT FID FROM GA_HYDRAULIC_KNOT UNION ALL SELECT FID FROM GA_HYDRAULIC_SECTION")));
                Assert.Equal("Operation completed successfully", document.Progress.lbState.Text);
            }
        }

        [Fact]
        public void TopologyWANotInitializedStopsBeforeAnyChange()
        {
            using (CGasDocument document = new CGasDocument("2.8.2", 0, FillNetwork))
            {
                document.Click(document.PlugIn.m_ckTBarBtHydraulicPopulate, DialogResult.Yes);

                // Messages[0] is the confirmation; the second box is the stop.
                Assert.Equal("Initialize the topology WA. Operation terminated", document.Messages[1]);
                Assert.Null(document.Progress);
                // 9999 is still in both tables, so nothing was deleted.
                Assert.Equal(new[] { "9999" }, document.Rows("SELECT NAME_NUMBER FROM GA_HYDRAULIC_KNOT"));
                Assert.Equal(new[] { "9999" }, document.Rows("SELECT NAME_NUMBER FROM GA_HYDRAULIC_SECTION"));
            }
        }

        [Fact]
        public void DateNotYyyyMMddEndsTheRebuild()
        {
            using (CGasDocument document = new CGasDocument("2.8.2", 1, d => d.Execute("INSERT INTO GA_POINT (FID, DATE_MODIFICATION) VALUES (@p0, @p1)", 1001, "2015-00-00")))
            {
                document.Click(document.PlugIn.m_ckTBarBtHydraulicPopulate, DialogResult.Yes);

                Assert.StartsWith("System.FormatException", document.Messages[1]);
                // The label read step 2 of 23 while the error box was shown, so the failure comes
                // after two steps of the job.
                Assert.Equal("Step 2 of 23 done", document.ProgressWhileMessage[1]);
                Assert.Equal("Operation failed", document.Progress.lbState.Text);
                // No section has been written when the job stops.
                Assert.Equal(new[] { "0" }, document.Rows("SELECT COUNT(*) FROM GA_HYDRAULIC_SECTION"));
            }
        }
    }
}
