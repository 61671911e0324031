/*
 * Adds two toolbar buttons to a Topobase document: one clears a hydraulic network (knots and
 * sections) and one rebuilds it from the gas network's junctions, pipes and connectivity.
 * OnInitToolBars adds the buttons only when the document's DM codes contain a given code, and
 * wires each button's Click event to its handler. The delete handler removes all knots and
 * sections and nulls the references held by nine point feature tables and GA_PIPE. The populate
 * handler needs the WA topology to be initialized. It keeps knots and sections that are still
 * referenced, creates missing ones, links features to them through SQL joins, and then derives
 * each section's end knots from GA_CONN rows. Both handlers report each step through
 * hlpProgressPerformStep on a shared CFrmProgress form, and each catches any exception, shows it
 * and reports failure on that form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

// Topobase references
using Topobase.Forms;
using Topobase.Forms.Events;
using Topobase.Data;
using Topobase.Data.Provider;

namespace Evneno.CountryKit.Gas
{
    /// <summary>
    /// Topobase document plug-in whose only state is the two toolbar buttons; all data work runs
    /// through Document.Connection inside the button click handlers.
    /// </summary>
    public class DocumentPlugIn : Topobase.Forms.DocumentPlugIn
    {

        #region Class Members
        #region Public

        /// <summary>
        /// Created with the plug-in instance and placed on the toolbar by OnInitToolBars; a click
        /// runs m_ckTBarBtHydraulicDelete_Click.
        /// </summary>
        public Topobase.Forms.ToolBarButton m_ckTBarBtHydraulicDelete = new Topobase.Forms.ToolBarButton();
        /// <summary>
        /// Created with the plug-in instance and placed on the toolbar by OnInitToolBars; a click
        /// runs m_ckTBarBtHydraulicPopulate_Click.
        /// </summary>
        public Topobase.Forms.ToolBarButton m_ckTBarBtHydraulicPopulate = new Topobase.Forms.ToolBarButton();

        #endregion Public
        #endregion Class Members

        #region Methods
        #region Public

        /// <summary>
        /// DLL constructor
        /// </summary>
        public DocumentPlugIn()
        { }

        /// <summary>
        /// Check if the gas country kit is licensed
        /// </summary>
        /// <returns>True if the gas country kit is licensed</returns>
        public override bool LicenseAvailable()
        {
            // Defers entirely to the base class; the gas-specific gate is the DM code check in
            // OnInitToolBars, which decides whether the buttons appear at all.
            return base.LicenseAvailable();
        }

        /// <summary>
        /// Toolbars initialization event handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        public override void OnInitToolBars(object sender, Topobase.Forms.Events.ToolBarsEventArgs e)
        {
            // Any failure while building the toolbar is shown in a message box instead of
            // propagating to the host, so the document still opens, only without these buttons.
            try
            {
                bool estaLicenciado = false;

                // Scans the document's DM codes by their trimmed string form; the first exact
                // match with "2.8.2" stops the scan. If no code matches, the method returns and
                // neither button is added or wired.
                IEnumerator enumerator = Document.DMCodes.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.ToString().Trim() == "2.8.2")
                    {
                        estaLicenciado = true;
                        break;
                    } 
                }
                if (estaLicenciado == false)
                    return;

                // Both buttons go onto the toolbar fetched by this exact caption.
                Topobase.Forms.ToolBar barFunctions = e.ToolBars.Item("Evneno CountryKit - Gas");


                // The third argument for each button is text looked up through CMessage by key, so
                // the shown wording depends on CMessage's resources.
                barFunctions.Buttons.Add(m_ckTBarBtHydraulicDelete, 
                                         "Delete",
                                         CMessage.Get("CLEAN_HYDRAULIC"));
                barFunctions.Buttons.Add(m_ckTBarBtHydraulicPopulate, 
                                         "Add",
                                         CMessage.Get("POPULATE_HYDRAULIC"));


                // Handlers are attached after the buttons are added; each += adds another
                // subscription, so running this twice on the same instance would run a handler
                // twice per click.
                m_ckTBarBtHydraulicDelete.Click += new EventHandler(m_ckTBarBtHydraulicDelete_Click);
                m_ckTBarBtHydraulicPopulate.Click += new EventHandler(m_ckTBarBtHydraulicPopulate_Click);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }
        #endregion Public


        #region Private

        /// <summary>
        /// Limpar dados na rede hidraulica
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        private void m_ckTBarBtHydraulicDelete_Click(object sender, EventArgs e)
        {
            // The connection is read before the try block, so a failure here is not caught by this
            // handler's catch.
            TBConnection oConn = Document.Connection;
            Command command = null;
            CFrmProgress frmProgress = null;

            try
            {
                // Any answer other than Yes returns before the progress form or any command
                // exists, so nothing is changed and the finally block finds command still null.
                if (MessageBox.Show(CMessage.Get("CLEAN_HYDRAULIC_ASK"), 
                                    "Topobase", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                

                frmProgress = new CFrmProgress();
                // The form is created only after confirmation, so an exception thrown before this
                // line reaches hlpProgressPerformStep with a null form.
                frmProgress.pBar.Maximum = 13;
                
                FeatureClass fcGA_HYDRAULIC_KNOT = oConn.FeatureClasses["GA_HYDRAULIC_KNOT"];
                FeatureClass fcGA_HYDRAULIC_SECTION = oConn.FeatureClasses["GA_HYDRAULIC_SECTION"];

                StringBuilder strSql = new StringBuilder();
                // FID > -1 matches every feature whose FID is zero or more, so this filter deletes
                // all rows of the class.
                strSql.Append("FID > -1 ");

                // Sections are deleted before knots, since sections hold knot references in
                // FROM_HYDRAULIC_KNOT and TO_HYDRAULIC_KNOT that the populate handler fills.
                fcGA_HYDRAULIC_SECTION.DeleteFeatures(strSql.ToString());
                // Progress text is assembled from three CMessage fragments around the step number
                // and the fixed total, giving a phase label with step 1 of 13.
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 1 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("FID > -1 ");

                // Knots go second; once both deletes have run, the hydraulic layer is empty and
                // the populate handler will recreate every knot and section.
                fcGA_HYDRAULIC_KNOT.DeleteFeatures(strSql.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 2 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                // No WHERE clause, so every valve row loses its knot link; the following
                // statements do the same for the other point tables, one statement and one
                // progress step each.
                strSql.Append("UPDATE GA_VALVE SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                // Each command is disposed right after it runs; the variable is then reassigned,
                // which is why the finally block only ever sees the latest command.
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 3 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                // The nine tables cleared here (GA_VALVE through GA_SOURCE) are the same nine the
                // populate handler relinks, so a table added to one handler needs a matching step
                // in the other.
                strSql.Append("UPDATE GA_SIPHON SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 4 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_ARMATURE SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 5 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HOUSE_CONNECTOR SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 6 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_FITTING SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 7 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_SAMPLE SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 8 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_FACILITY SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 9 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_TANK SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 10 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_SOURCE SET FID_HYDRAULIC_KNOT = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 11 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                // Pipes reference sections, not knots, so this clears FID_HYDRAULIC_SECTION; it
                // reports no numbered step of its own and is followed only by the success message.
                strSql.Append("UPDATE GA_PIPE SET FID_HYDRAULIC_SECTION = NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"));
            }
            catch (Exception ex)
            {
                // The full exception text is shown first, then the form label reads the failure
                // message; statements that ran before the failure keep their effect as far as this
                // code is concerned.
                MessageBox.Show(ex.ToString());

                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATIONFAILED"));
            }
            finally
            {
                // Each command is disposed as soon as it has run, so this only disposes a command
                // whose statement failed.
                if (command != null)
                    command.Dispose();
            }
        }


        /// <summary>
        /// Rebuilds the hydraulic layer in place: it removes knots and sections nobody references,
        /// creates the missing ones, links point features and pipes to them, then fills each
        /// section's FROM and TO knot from connectivity. Each link statement touches only rows
        /// whose reference is still null, so running it again keeps links that already exist.
        /// </summary>
        private void m_ckTBarBtHydraulicPopulate_Click(object sender, EventArgs e)
        {
            TBConnection oConn = Document.Connection;
            Command command = null;
            CFrmProgress frmProgress = null;

            try
            {
                // A No answer returns before the topology check or any change.
                if (MessageBox.Show(CMessage.Get("POPULATE_HYDRAULIC_ASK"), "Topobase", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;

                // The WA topology must be initialized before anything is changed; otherwise a
                // message is shown and the method returns without creating the progress form.
                Topobase.Data.Doc.Topologies.Topology topWA = oConn.Topologies.Get("WA");
                if(topWA.Initialized ==  false)
                {
                    MessageBox.Show(CMessage.Get("INITIALIZE_TOPOLOGY_WA") + ". " + 
                                    CMessage.Get("OPERATION_TERMINATED"));
                    return;
                }
                
                frmProgress = new CFrmProgress();
                // Steps are counted one per call to hlpProgressPerformStep: 22 steps and the final
                // message, so the bar is full when the rebuild ends.
                frmProgress.pBar.Maximum = 23;

                // Feature classes are looked up by table name; the later SQL names the same tables
                // directly, so a renamed table must be changed in both places.
                FeatureClass fcGA_HYDRAULIC_KNOT = oConn.FeatureClasses["GA_HYDRAULIC_KNOT"];
                FeatureClass fcGA_V_430_LEITUNGSKNOTEN = oConn.FeatureClasses["GA_V_430_LEITUNGSKNOTEN"];
                FeatureClass fcGA_HYDRAULIC_SECTION = oConn.FeatureClasses["GA_HYDRAULIC_SECTION"];
                FeatureClass fcGA_PIPE = oConn.FeatureClasses["GA_PIPE"];

                // Step 1 is reported before any data change, so the label shows progress as soon
                // as the form appears.
                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 1 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Deletes knots that no junction references through HYDRAULISCHER_KNOTENREF. The
                // is not null filter matters: in SQL a NULL inside a NOT IN list makes the test
                // never true, so without it no knot would be deleted.
                StringBuilder strSql = new StringBuilder();
                strSql.Append("FID NOT IN ");
                strSql.Append("(SELECT HYDRAULISCHER_KNOTENREF ");
                strSql.Append("FROM GA_V_430_LEITUNGSKNOTEN ");
                strSql.Append("WHERE HYDRAULISCHER_KNOTENREF is not null ");
                strSql.Append(") ");

                fcGA_HYDRAULIC_KNOT.DeleteFeatures(strSql.ToString());

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 2 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                strSql = new StringBuilder();
                // Selects junctions without a knot reference; each one gets a new knot in the loop
                // below.
                strSql.Append("HYDRAULISCHER_KNOTENREF is null");

                FeatureList features = fcGA_V_430_LEITUNGSKNOTEN.GetFeatures(strSql.ToString());

                IEnumerator<Feature> enumerFetures = features.GetEnumerator();
                while (enumerFetures.MoveNext())
                {
                    Feature fLEITUNGSKNOTEN = enumerFetures.Current;
                    // CreateFeature only builds the knot in memory; the row is written by
                    // InsertFeature at the end of each pass.
                    Feature fHydraulicKnot = fcGA_HYDRAULIC_KNOT.CreateFeature();

                    fHydraulicKnot.Geometry = fLEITUNGSKNOTEN.Geometry;
                    // The junction's FID is stored in NAME_NUMBER, and that value is the join key
                    // the later UPDATE statements use to find this knot (c.FID = b.NAME_NUMBER).
                    fHydraulicKnot.Attributes["NAME_NUMBER"].Value = fLEITUNGSKNOTEN.FID;
                    // Every knot made here gets knot type 1, whatever the junction.
                    fHydraulicKnot.Attributes["ID_KNOT_TYPE"].Value = 1;

                    // LETZTE_AENDERUNG is read as a string and parsed as eight digits, year then
                    // month then day, in the invariant culture. Blank or whitespace gives a null
                    // date. Any other form, including digits with padding around them, makes
                    // ParseExact throw; the outer catch then stops the whole run with the knots
                    // already inserted left in place.
                    string s_LETZTE_AENDERUNG = fLEITUNGSKNOTEN.Attributes["LETZTE_AENDERUNG"].ValueString;

                    if (s_LETZTE_AENDERUNG.Trim().Length == 0)
                        fHydraulicKnot.Attributes["DATE_MODIFICATION"].Value = null;
                    else
                        fHydraulicKnot.Attributes["DATE_MODIFICATION"].Value = DateTime.ParseExact(s_LETZTE_AENDERUNG, 
                                                                                                    "yyyyMMdd",
                                                                                                    CultureInfo.InvariantCulture);

                    // Passed by ref, so the insert may hand back an updated feature object.
                    fcGA_HYDRAULIC_KNOT.InsertFeature(ref fHydraulicKnot);
                }

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 3 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));



                // For each valve with no knot, the subquery finds the GA_POINT row whose FID_ATTR
                // is the valve's FID, then the knot whose NAME_NUMBER is that point's FID. No
                // match leaves the column null. If more than one knot matches, the scalar subquery
                // fails in SQL and the catch ends the run.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_VALVE a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 4 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                // Same join as for valves, applied to siphons; the following blocks repeat it
                // unchanged for the other point tables, each with one progress step.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_SIPHON a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 5 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_ARMATURE a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 6 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HOUSE_CONNECTOR a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 7 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_FITTING a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 8 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_SAMPLE a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 9 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_FACILITY a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 10 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_TANK a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 11 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_SOURCE a ");
                strSql.Append("SET a.FID_HYDRAULIC_KNOT = ");
                strSql.Append    ("(SELECT b.FID ");
                strSql.Append    (" FROM GA_HYDRAULIC_KNOT b, GA_POINT c ");
                strSql.Append    (" WHERE c.FID = b.NAME_NUMBER and ");
                strSql.Append    ("       c.FID_ATTR = a.FID) ");
                strSql.Append("WHERE a.FID_HYDRAULIC_KNOT is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 12 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                // Removes sections that no pipe references; as with the knots, the not-null filter
                // keeps NULLs out of the NOT IN list so the delete can match rows at all.
                StringBuilder strFilter = new StringBuilder();
                strFilter.Append("FID NOT IN ");
                strFilter.Append("(SELECT FID_HYDRAULIC_SECTION ");
                strFilter.Append("FROM GA_PIPE ");
                strFilter.Append("WHERE FID_HYDRAULIC_SECTION is not null ");
                strFilter.Append(") ");

                fcGA_HYDRAULIC_SECTION.DeleteFeatures(strFilter.ToString());

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 13 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                strFilter = new StringBuilder();
                strFilter.Append("FID_HYDRAULIC_SECTION is null");

                // Pipes without a section each get a new section in the loop below.
                FeatureList featuresPipe = fcGA_PIPE.GetFeatures(strFilter.ToString());

                IEnumerator<Feature> enumerFeturesPipe = featuresPipe.GetEnumerator();
                while (enumerFeturesPipe.MoveNext())
                {
                    Feature fPIPE = enumerFeturesPipe.Current;                   

                    Feature fHydraulicSection = fcGA_HYDRAULIC_SECTION.CreateFeature();

                    strSql = new StringBuilder();
                    // Sums LENGTH over every GA_LINE row that belongs to this pipe. For example,
                    // two lines of 12.5 and 7.5 give 20, which is stored in REFERENCE_LENGTH as
                    // the scalar's string form.
                    strSql.Append("SELECT SUM(LENGTH) FROM GA_LINE ");
                    // The pipe FID is appended straight into the SQL text, so each pipe builds and
                    // runs its own statement.
                    strSql.Append("WHERE FID_ATTR = " + fPIPE.FID);

                    command = new Command(strSql.ToString(), oConn);
                    String s_LENGTH = command.ExecuteScalar().ToString();
                    command.Dispose();

                    // NAME_NUMBER holds the pipe FID, the key the following UPDATE uses to link
                    // the pipe back to this section.
                    fHydraulicSection.Attributes["NAME_NUMBER"].Value = fPIPE.FID;
                    fHydraulicSection.Attributes["REFERENCE_LENGTH"].Value = s_LENGTH;
                    // A missing outside diameter becomes 0 instead of null.
                    if (fPIPE.Attributes["DIAMETER_OUTSIDE"].Value == null)
                        fHydraulicSection.Attributes["REFERENCE_DIAMETER"].Value = 0;
                    else
                        fHydraulicSection.Attributes["REFERENCE_DIAMETER"].Value = fPIPE.Attributes["DIAMETER_OUTSIDE"].Value;

                    // The modification date is copied as is, so a null pipe date gives a null
                    // section date.
                    fHydraulicSection.Attributes["DATE_MODIFICATION"].Value = fPIPE.Attributes["DATE_MODIFICATION"].Value;

                    fcGA_HYDRAULIC_SECTION.InsertFeature(ref fHydraulicSection);
                }

                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 14 " +
                                                   CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                   CMessage.Get("EXECUTED_PHASE_3"));

                // Links each unlinked pipe to the section whose NAME_NUMBER equals the pipe's FID.
                // The FROM and TO passes below join through GA_PIPE.FID_HYDRAULIC_SECTION, so this
                // must run before them.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_PIPE a ");
                strSql.Append("SET a.FID_HYDRAULIC_SECTION = ");
                strSql.Append(    "(SELECT b.FID ");
                strSql.Append(    " FROM GA_HYDRAULIC_SECTION b ");
                strSql.Append(    " WHERE a.FID = b.NAME_NUMBER ");
                strSql.Append(") ");
                strSql.Append("WHERE a.FID_HYDRAULIC_SECTION is null ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 15 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));


                // First FROM pass, with no outer WHERE, so every section's FROM_HYDRAULIC_KNOT is
                // overwritten and becomes null where nothing matches. The chain is junction a to
                // connection b (junction on FID_FROM), b to line c of class id 23 on FID_TO with
                // FLOW = 1, c to pipe d, d to section e, the same row as z. When several junctions
                // match, min picks the smallest knot reference.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.FROM_HYDRAULIC_KNOT =  " );
                strSql.Append     ("(SELECT min(a.HYDRAULISCHER_KNOTENREF) " );
                strSql.Append      (" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append         ("      GA_CONN b, ");
                strSql.Append         ("      GA_LINE c, ");
                strSql.Append         ("      GA_PIPE d, ");
                strSql.Append         ("      GA_HYDRAULIC_SECTION e ");
                strSql.Append      (" WHERE a.FID = b.FID_FROM and ");
                strSql.Append      ("       b.FID_TO = c.FID and ");
                strSql.Append      ("       b.FLOW = 1 and ");
                strSql.Append      ("       b.F_CLASS_ID_TO = 23 and ");
                strSql.Append      ("       c.FID_ATTR = d.FID and ");
                strSql.Append      ("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append      ("       e.FID = z.FID) ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 16 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Second FROM pass, for sections still null: the connection direction is reversed
                // (junction on FID_TO, line on FID_FROM) and FLOW is still 1.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_TO and ");
                strSql.Append("       b.FID_FROM = c.FID and ");
                strSql.Append("       b.FLOW = 1 and ");
                strSql.Append("       b.F_CLASS_ID_FROM = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 17 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Third FROM pass, for sections still null: junction on FID_FROM as in the first
                // pass, but with no FLOW condition. Because each pass only fills nulls, matches
                // that satisfy a FLOW condition take priority. For example, knot refs 40 and 25
                // found in the first pass give 25, and this pass leaves that value alone.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_FROM and ");
                strSql.Append("       b.FID_TO = c.FID and ");
                strSql.Append("       b.F_CLASS_ID_TO = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 18 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Last FROM pass: reversed direction, again with no FLOW condition; sections with
                // no matching connection at all keep a null FROM knot.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.FROM_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_TO and ");
                strSql.Append("       b.FID_FROM = c.FID and ");
                strSql.Append("       b.F_CLASS_ID_FROM = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.FROM_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 19 " +
                                                   CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                   CMessage.Get("EXECUTED_PHASE_3"));

                // First TO pass, same shape as the first FROM pass but with FLOW = 2. It also has
                // no outer WHERE, so every section's TO_HYDRAULIC_KNOT is reset before the
                // fallback passes fill the remaining nulls.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_FROM and ");
                strSql.Append("       b.FID_TO = c.FID and ");
                strSql.Append("       b.FLOW = 2 and ");
                strSql.Append("       b.F_CLASS_ID_TO = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 20 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Second TO pass: reversed connection direction with FLOW = 2, only for sections
                // still lacking a TO knot.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_TO and ");
                strSql.Append("       b.FID_FROM = c.FID and ");
                strSql.Append("       b.FLOW = 2 and ");
                strSql.Append("       b.F_CLASS_ID_FROM = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 21 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Third TO pass: junction on FID_FROM with no FLOW condition, only where TO is
                // still null.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_FROM and ");
                strSql.Append("       b.FID_TO = c.FID and ");
                strSql.Append("       b.F_CLASS_ID_TO = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                hlpProgressPerformStep(frmProgress, CMessage.Get("EXECUTED_PHASE_1") + " 22 " +
                                                    CMessage.Get("EXECUTED_PHASE_2") + " 23 " +
                                                    CMessage.Get("EXECUTED_PHASE_3"));

                // Last TO pass: reversed direction with no FLOW condition; sections that nothing
                // matches keep a null TO knot.
                strSql = new StringBuilder();
                strSql.Append("UPDATE GA_HYDRAULIC_SECTION z ");
                strSql.Append("SET z.TO_HYDRAULIC_KNOT =  ");
                strSql.Append("(SELECT min(a.HYDRAULISCHER_KNOTENREF) ");
                strSql.Append(" FROM GA_V_430_LEITUNGSKNOTEN a, ");
                strSql.Append("      GA_CONN b, ");
                strSql.Append("      GA_LINE c, ");
                strSql.Append("      GA_PIPE d, ");
                strSql.Append("      GA_HYDRAULIC_SECTION e ");
                strSql.Append(" WHERE a.FID = b.FID_TO and ");
                strSql.Append("       b.FID_FROM = c.FID and ");
                strSql.Append("       b.F_CLASS_ID_FROM = 23 and ");
                strSql.Append("       c.FID_ATTR = d.FID and ");
                strSql.Append("       d.FID_HYDRAULIC_SECTION = e.FID and ");
                strSql.Append("       e.FID = z.FID) ");
                strSql.Append("WHERE z.TO_HYDRAULIC_KNOT is NULL ");
                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                command = new Command(strSql.ToString(), oConn);
                command.ExecuteNonQuery();
                command.Dispose();

                // The final step fills the bar (22 numbered steps plus this one against a maximum
                // of 23) and leaves the success text on the form.
                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"));
            }
            catch (Exception exp)
            {
                // Shows the full exception, then puts the failure message on the form; if the
                // failure came before the form was created, the helper's own catch reports the
                // null form in a second message box.
                MessageBox.Show(exp.ToString());
                hlpProgressPerformStep(frmProgress, CMessage.Get("OPERATIONFAILED"));
            }
            finally
            {
                // Runs on every exit, including the early returns, where command is still null.
                if (command != null)
                    command.Dispose();            
            }   
        }


        /// <summary>
        /// Passo a progresso e a mensagem
        /// </summary>
        /// <param name="frmProgress">Gerenciador do progresso</param>
        /// <param name="state">Mensagem</param>
        private void hlpProgressPerformStep(CFrmProgress frmProgress, string state)
        {
            // Failures here, including a null form, are caught and shown, so progress reporting
            // never throws back into the handlers' own catch blocks.
            try
            {
                frmProgress.lbState.Text = state;
                // Each call advances the bar by one step, so the handlers' Maximum values must
                // equal the number of calls for the bar to end full.
                frmProgress.pBar.PerformStep();

                // The first call makes the form visible; later calls leave it shown.
                frmProgress.Show();
                // The handlers do all their work on the UI thread, so an explicit Refresh is what
                // repaints the new label and bar position between long SQL statements.
                frmProgress.Refresh();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString());
            }
        }
        #endregion Private
        #endregion Methods
    }
}
