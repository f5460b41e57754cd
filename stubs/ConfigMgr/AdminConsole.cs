// Stand-in for the console SDK types that the extensions derive from or receive: the console creates
// a page or dialog and hands it SmsPageData with the connection and the selected object.
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace Microsoft.ConfigurationManagement.AdminConsole
{
    public class SmsPageData
    {
        public ConnectionManagerBase ConnectionManager { get; set; }

        /// <summary>The object selected in the console, for a property page.</summary>
        public IResultObject PropertyManager { get; set; }
    }

    public class SmsFormData
    {
    }

    public class SmsPageControl : UserControl
    {
        public SmsPageControl(SmsPageData pageData)
        {
            PropertyManager = pageData.PropertyManager;
        }

        public string Title { get; set; }

        public IResultObject PropertyManager { get; }

        public virtual void InitializePageControl()
        {
        }
    }

    public class SmsCustomDialog : Form
    {
        public string Title { get; set; }

        public virtual bool Initialize(Assembly assembly, SmsFormData propertySheet, SmsPageData pageData)
        {
            return true;
        }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.Common
{
    public static class SmsFolderBrowserHelper
    {
        /// <summary>The folder the user picks, or an empty string when cancelled.</summary>
        public static string BrowseFolder(System.IntPtr ownerHandle, Control parent, string initialFolder, bool showNewFolderButton)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = initialFolder ?? string.Empty, ShowNewFolderButton = showNewFolderButton })
                return dialog.ShowDialog(parent) == DialogResult.OK ? dialog.SelectedPath : string.Empty;
        }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.OsdCommon
{
    public static class OsdUtilities
    {
        /// <summary>Whether a path is a network path (\\server\share...).</summary>
        public static bool CheckNetFolderPath(string path)
        {
            return path != null && path.StartsWith(@"\\") && path.TrimStart('\\').Contains(@"\");
        }
    }
}
