/*
 * Gives each test a fresh gas document: it empties the tables, stores one DM code and optionally a
 * WA topology row, and lets the test insert its rows. It then loads the plug-in on its own
 * TBConnection and builds its toolbars in a window that is never shown. Tests drive the plug-in
 * through Click, which presses a toolbar button and answers each message box from a timer, and
 * read the results back with Rows on a second connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MySqlConnector;
using Topobase.Data;
using Topobase.Forms;
using Topobase.Forms.Events;
using Xunit;

// The tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evneno.CountryKit.Gas.Tests
{
    /// <summary>
    /// A gas document on the database that setup.sh loads, emptied, with the plug-in loaded and its
    /// toolbars built, as the host does after the licence answered yes.
    /// </summary>
    internal sealed class CGasDocument : IDisposable
    {
        /// <summary>
        /// Both the test's own connection and the plug-in's TBConnection use this string, so both
        /// read and write the same database.
        /// </summary>
        private const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=gas;User ID=gas;Password=gas";

        private static readonly string[] m_tables =
        {
            "GA_HYDRAULIC_KNOT", "GA_HYDRAULIC_SECTION", "GA_VALVE", "GA_SIPHON", "GA_ARMATURE", "GA_HOUSE_CONNECTOR",
            "GA_FITTING", "GA_SAMPLE", "GA_FACILITY", "GA_TANK", "GA_SOURCE", "GA_PIPE", "GA_POINT", "GA_LINE",
            "GA_CONN", "TB_DMCODES", "TB_TOPOLOGY"
        };

        /// <summary>
        /// Skips the two hydraulic tables and takes the nine from GA_VALVE to GA_SOURCE, the tables
        /// that the tests fill with a FID_HYDRAULIC_KNOT link.
        /// </summary>
        internal static readonly string[] FittingTables = m_tables.Skip(2).Take(9).ToArray();

        /// <summary>
        /// This session is kept apart from the plug-in's connection and, unlike TBConnection, does
        /// not add EMPTY_STRING_IS_NULL.
        /// </summary>
        private readonly MySqlConnection m_sql = new MySqlConnection(ConnectionString);
        private readonly TBConnection m_connection;

        public readonly DocumentPlugIn PlugIn = new DocumentPlugIn();
        public readonly Form Window = new Form();

        /// <summary>
        /// The texts of the modal message boxes, and the progress form's text while each was shown.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Runs parallel to Messages, with one entry for each box; the entry is null where no
        /// progress form was open.
        /// </summary>
        public readonly List<string> ProgressWhileMessage = new List<string>();

        public CGasDocument(string dmCode, int? topologyWAInitialized, Action<CGasDocument> fill)
        {
            m_sql.Open();
            foreach (string table in m_tables)
                Execute("DELETE FROM " + table);
            Execute("INSERT INTO TB_DMCODES (CODE) VALUES (@p0)", dmCode);
            // With no value, TB_TOPOLOGY stays empty and Topologies.Get reports WA as not
            // initialized.
            if (topologyWAInitialized.HasValue)
                Execute("INSERT INTO TB_TOPOLOGY (NAME, INITIALIZED) VALUES (@p0, @p1)", "WA", topologyWAInitialized.Value);
            fill?.Invoke(this);

            m_connection = new TBConnection(ConnectionString);
            PlugIn.Document = new Document(m_connection);
            PlugIn.OnInitToolBars(Window, new ToolBarsEventArgs(Window));
        }

        public CFrmProgress Progress
        {
            // Null when no progress form is open; SingleOrDefault throws if two are open.
            get { return Application.OpenForms.OfType<CFrmProgress>().SingleOrDefault(); }
        }

        public void Execute(string sql, params object[] values)
        {
            using (MySqlCommand command = new MySqlCommand(sql, m_sql))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of the query, each as its values joined by "|", NULL as "NULL".
        /// </summary>
        public List<string> Rows(string sql)
        {
            List<string> rows = new List<string>();
            using (MySqlCommand command = new MySqlCommand(sql, m_sql))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string[] values = new string[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        object value = reader.GetValue(i);
                        // Dates become yyyy-MM-dd with no time, and numbers use the invariant
                        // culture, so 12.5 reads as 12.5 and a DATE column compares as 2015-03-12.
                        values[i] = value == DBNull.Value ? "NULL"
                                  : value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd")
                                  : Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    rows.Add(string.Join("|", values));
                }
            }
            return rows;
        }

        /// <summary>
        /// Clicks the button as the user does and gives the answer to each message box it shows.
        /// </summary>
        public void Click(Topobase.Forms.ToolBarButton button, DialogResult answer)
        {
            using (Timer timer = new Timer())
            {
                timer.Interval = 20;
                timer.Tick += delegate
                {
                    // ToArray copies the list first, because answering a box closes it and changes
                    // OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // A modal box runs its own message loop, so this WinForms timer still
                        // ticks while the box waits; a form whose DialogResult is already set is
                        // being answered and is skipped.
                        if (!form.Modal || form.DialogResult != DialogResult.None)
                            continue;
                        // Depends on the message box form keeping its text in a private field of
                        // this name; if the field is missing, text is null and GetValue throws.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Messages.Add((string)text.GetValue(form));
                        ProgressWhileMessage.Add(Progress == null ? null : Progress.lbState.Text);
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                // PerformClick runs the handler on this thread and returns only after it does, so
                // every box has been answered by the time the timer is disposed.
                button.PerformClick();
            }
        }

        public void Dispose()
        {
            // The progress form stays open after a job, so it is closed here before the window and
            // the connections are released.
            if (Progress != null)
                Progress.Close();
            Window.Dispose();
            m_connection.Dispose();
            m_sql.Dispose();
        }
    }
}
