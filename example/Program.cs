// Example host: stands in for the GIS host program that loads the plug-in. It opens the document,
// loads the plug-in, asks its licence and only on a yes builds the toolbars and shows the window.
using System;
using System.Configuration;
using System.Windows.Forms;
using Topobase.Data;
using Topobase.Forms;
using Topobase.Forms.Events;

namespace Evneno.CountryKit.Gas.Example
{
    /// <summary>
    /// The host's part, with the stand-in in stubs/.
    /// </summary>
    public static class CProgram
    {
        [STAThread]
        public static int Main()
        {
            string connectionString = ConfigurationManager.ConnectionStrings["Document"].ConnectionString;
            using (TBConnection connection = new TBConnection(connectionString))
            {
                DocumentPlugIn plugIn = new DocumentPlugIn();
                plugIn.Document = new Document(connection);

                if (!plugIn.LicenseAvailable())
                {
                    Console.WriteLine("The licence of the gas country kit is not available: the plug-in is not loaded.");
                    return 1;
                }
                Console.WriteLine("The licence of the gas country kit is available.");

                Form window = new Form();
                window.Text = "Gas network document";
                plugIn.OnInitToolBars(window, new ToolBarsEventArgs(window));
                Application.Run(window);
                return 0;
            }
        }
    }
}
