// Stand-in for the console's part: connects the provider stand-in to a site file, builds SmsPageData
// for the selected device, creates the page or dialog named on the command line and shows it.
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ConsoleHost <site file> CIMCPropertyPage <device ResourceId> | ImportServers | DriverImportWizard | ConfigurationPools | TaskManager");
            return 2;
        }
        WqlConnectionManager connection = new WqlConnectionManager();
        connection.Connect(args[0]);
        SmsPageData pageData = new SmsPageData { ConnectionManager = connection };
        if (args.Length > 2)
            pageData.PropertyManager = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_R_System").Cast<IResultObject>()
                .FirstOrDefault(device => device["ResourceId"].StringValue == args[2]);

        switch (args[1])
        {
            case "CIMCPropertyPage":
                if (pageData.PropertyManager == null)
                {
                    Console.Error.WriteLine("no device with ResourceId " + (args.Length > 2 ? args[2] : "(none)"));
                    return 2;
                }
                var page = new Calranex.Integration.CIMCInformationPage.CIMCPropertyPage(pageData) { Dock = DockStyle.Fill };
                page.InitializePageControl();
                // The page is shown alone in a plain form with no OK, Cancel or Apply buttons, so
                // nothing here makes the page save its changes; the console shows it among the
                // object's property pages in a sheet that has those buttons.
                var sheet = new Form { Text = page.Title, ClientSize = page.Size };
                sheet.Controls.Add(page);
                Application.Run(sheet);
                return 0;
            case "ImportServers":
                return OpenImportServers(pageData);
            case "DriverImportWizard":
                return OpenDriverImportWizard(pageData);
            case "ConfigurationPools":
                return OpenConfigurationPools(pageData);
            case "TaskManager":
                return OpenTaskManager(pageData);
            default:
                Console.Error.WriteLine("unknown extension " + args[1]);
                return 2;
        }
    }

    // One method a dialog: a dialog that hosts WPF fails when its method is compiled, not the host.
    static int OpenImportServers(SmsPageData pageData) => ShowDialog(new Calranex.Integration.ImportServers.ImportServers(), pageData);

    static int OpenDriverImportWizard(SmsPageData pageData) => ShowDialog(new Calranex.Integration.DriverImportWizard.DriverImportWizard(), pageData);

    static int OpenConfigurationPools(SmsPageData pageData) => ShowDialog(new Calranex.Integration.PoolManager.ConfigurationPools(), pageData);

    static int OpenTaskManager(SmsPageData pageData) => ShowDialog(new Calranex.Integration.TaskManager.TaskManager(), pageData);

    static int ShowDialog(SmsCustomDialog dialog, SmsPageData pageData)
    {
        dialog.Initialize(dialog.GetType().Assembly, new SmsFormData(), pageData);
        dialog.ShowDialog();
        return 0;
    }
}
