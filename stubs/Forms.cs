// Stand-in for the forms API of the GIS host program that loads the plug-in. The host is a whole
// GIS program and is not rebuilt here: this file holds only the members that the plug-in calls,
// on real WinForms toolbars, and a licence answer that is always no.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MySqlConnector;
using Topobase.Data;
using Topobase.Forms.Events;

namespace Topobase.Forms
{
    /// <summary>
    /// Base class of a plug-in that the host loads into an open document.
    /// </summary>
    public abstract class DocumentPlugIn
    {
        /// <summary>
        /// The open document, set by the host before it calls the plug-in.
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Called by the host when it builds its toolbars.
        /// </summary>
        public virtual void OnInitToolBars(object sender, ToolBarsEventArgs e)
        { }

        /// <summary>
        /// The host's licence answer. The licence service is not here, so the answer is always no.
        /// </summary>
        public virtual bool LicenseAvailable()
        {
            return false;
        }
    }

    /// <summary>
    /// A document open in the host, on its database.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Opens the document on the connection to its database.
        /// </summary>
        public Document(TBConnection connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// The connection to the document's database.
        /// </summary>
        public TBConnection Connection { get; private set; }

        /// <summary>
        /// The document's DM codes, as stored in its table TB_DMCODES.
        /// </summary>
        public List<string> DMCodes
        {
            get
            {
                List<string> codes = new List<string>();
                using (MySqlCommand command = new MySqlCommand("SELECT CODE FROM TB_DMCODES", Connection.MySqlConnection))
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        codes.Add(reader.GetString(0));
                }
                return codes;
            }
        }
    }

    /// <summary>
    /// A button of a host toolbar.
    /// </summary>
    public class ToolBarButton : ToolStripButton
    { }

    /// <summary>
    /// A host toolbar.
    /// </summary>
    public class ToolBar : ToolStrip
    {
        /// <summary>
        /// Makes the toolbar with its title.
        /// </summary>
        public ToolBar(string title)
        {
            Name = title;
            Text = title;
            Buttons = new ToolBarButtons(this);
        }

        /// <summary>
        /// The buttons of the toolbar.
        /// </summary>
        public ToolBarButtons Buttons { get; private set; }
    }

    /// <summary>
    /// The buttons of a host toolbar.
    /// </summary>
    public class ToolBarButtons
    {
        private readonly ToolBar m_toolBar;

        internal ToolBarButtons(ToolBar toolBar)
        {
            m_toolBar = toolBar;
        }

        /// <summary>
        /// Puts the button on the toolbar. There is no art here, so the image's name is its text.
        /// </summary>
        public void Add(ToolBarButton button, string image, string toolTip)
        {
            button.Text = image;
            button.ToolTipText = toolTip;
            m_toolBar.Items.Add(button);
        }
    }
}

namespace Topobase.Forms.Events
{
    /// <summary>
    /// The host's toolbars, handed to OnInitToolBars.
    /// </summary>
    public class ToolBarsEventArgs : EventArgs
    {
        /// <summary>
        /// The toolbars of the host window that holds them.
        /// </summary>
        public ToolBarsEventArgs(Control window)
        {
            ToolBars = new ToolBars(window);
        }

        public ToolBars ToolBars { get; private set; }
    }

    /// <summary>
    /// The toolbars registered in a host window, by title.
    /// </summary>
    public class ToolBars
    {
        private readonly Control m_window;

        internal ToolBars(Control window)
        {
            m_window = window;
        }

        /// <summary>
        /// The toolbar registered under the title; the first time a title is asked for, a new
        /// toolbar is registered under it in the window.
        /// </summary>
        public ToolBar Item(string title)
        {
            foreach (Control control in m_window.Controls)
            {
                ToolBar toolBar = control as ToolBar;
                if (toolBar != null && toolBar.Name == title)
                    return toolBar;
            }
            ToolBar newToolBar = new ToolBar(title);
            m_window.Controls.Add(newToolBar);
            return newToolBar;
        }
    }
}
