using System.Windows.Forms;

namespace Evneno.CountryKit.Gas
{
    /// <summary>
    /// Progress of a hydraulic-model job: a bar that takes one step for each step of the job, and
    /// the text of the last step.
    /// </summary>
    public partial class CFrmProgress : Form
    {
        /// <summary>
        /// Form constructor
        /// </summary>
        public CFrmProgress()
        {
            InitializeComponent();
        }
    }
}
