using System;
using System.Windows.Forms;

namespace Calranex.Integration.DriverImportWizard.Model
{
    /// <summary>
    /// Holds the window information of the hosting dialog
    /// </summary>
    public static class DriverImportHelper
    {
        /// <summary>
        /// Gets or sets the handle of the hosting dialog
        /// </summary>
        public static IntPtr Handle { get; set; }

        /// <summary>
        /// Gets or sets the parent of the hosting dialog
        /// </summary>
        public static Control Parent { get; set; }
    }
}
