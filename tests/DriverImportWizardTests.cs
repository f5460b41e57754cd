/*
 * Tests the driver import wizard through its view models alone, with no windows. Each test gets
 * its own temporary folder, deleted on Dispose, and a WqlConnectionManager in which it creates
 * boot images and then queries the SMS_ classes the wizard wrote. Driver zips are built in code,
 * either picked as local files or served from the DownloadServer on loopback. Import runs the
 * wizard as Finish does: it sets the page view models in order, sets the current page to the
 * progress page and starts the background worker. Its posted callbacks then run on the test thread
 * until the summary page is reached. The remaining tests check page validation: zip rules, save
 * shares, operating systems by site version, and boot image selection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.DriverImportWizard.ViewModel;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common;
using Calranex.Integration.UI.Common.ViewModel;
using Download;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Calranex.Tests
{
    public class DriverImportWizardTests : IDisposable
    {
        /// <summary>
        /// Must equal the PackageName written into DriverPackageInfo.xml by DriverZip; the import
        /// names the driver package and its folder after it.
        /// </summary>
        const string Package = "Calranex UCS C-Series Windows 2012 R2 x64 Drivers";
        /// <summary>
        /// Used both as the subfolder name on the download site and as the wizard's ComponentName,
        /// so the catalogue lookup finds the zip under it.
        /// </summary>
        const string Component = "UCS SCU Windows 2012-R2-x64 Driver package for UCS C-Series Servers";
        /// <summary>
        /// The N format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder under the temporary path.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly WqlConnectionManager connection = new WqlConnectionManager();

        public DriverImportWizardTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so the zips and the download and save folders made under it go too.
            Directory.Delete(folder, true);
        }

        string Folder(string name)
        {
            // CreateDirectory also creates missing parents and returns an existing folder
            // unchanged, so a name like "site/" + Component makes a nested folder.
            return Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
        }

        /// <summary>A driver zip with DriverPackageInfo.xml and a network and a system device driver.</summary>
        string DriverZip(string path)
        {
            // The zip holds DriverPackageInfo.xml with version 2.0.4, which the catalogue reports.
            // It also holds two INF files: a Net class driver whose provider comes through the
            // %CAL% string token, which must resolve to Calranex, and a System class driver whose
            // provider is given literally.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var files = new Dictionary<string, string>
                {
                    { "DriverPackageInfo.xml", "<DriverPackageInformation><PackageName>" + Package + "</PackageName><Version>2.0.4</Version></DriverPackageInformation>" },
                    { "w2k12r2_NetCal/calnet.inf", "[Version]\nClass=Net\nProvider=%CAL%\n[Strings]\nCAL=\"Calranex\"\n" },
                    { "w2k12r2_MgmtCal/calmgmt.inf", "[Version]\nClass=System\nProvider=Calranex\n" },
                };
                // In Create mode a ZipArchive can have only one entry open for writing. Disposing
                // each writer closes its entry before the next one is created.
                foreach (var file in files)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(file.Key).Open()))
                        writer.Write(file.Value);
            }
            return path;
        }

        /// <summary>Runs the wizard's import from the progress page, as Finish does, and returns the summary.</summary>
        string Import(SaveZipViewModel saveZip, string bootImageId)
        {
            DriverImportWizardViewModel wizard = new DriverImportWizardViewModel();
            // The wizard's connection field is non-public, so the test's connection is set into it
            // by reflection.
            typeof(DriverImportWizardViewModel).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard, connection);
            // The single ticked row (id, name, selected) is the boot image the import should add
            // drivers to.
            BootImageSelectionViewModel bootImages = new BootImageSelectionViewModel { UpdatePoint = true };
            bootImages.DriverInformationTable.Rows.Add(bootImageId, "Boot image (x64)", true);
            // The order matters: index 3 is the progress page and index 4 the summary page, and
            // both indexes are used below.
            wizard.Pages = new ReadOnlyCollection<CompleteStep>(new WizardControlViewModelBase[]
            {
                saveZip,
                new SaveDriverViewModel { PackageSavePath = Folder("package"), DriverSavePath = Folder("drivers") },
                bootImages,
                new DriverImportProgressViewModel(),
                new SummaryViewModel()
            }.Select(page => new CompleteStep { ViewModel = page }).ToList());
            // Starting on the progress page skips the earlier pages' navigation, as pressing
            // Finish does.
            wizard.CurrentPageIndex = 3;
            // The worker posts its progress and completion to the SynchronizationContext current
            // when it starts. The test's context must therefore be installed first, and the
            // previous one is restored in finally so later code on this thread does not inherit
            // it.
            SynchronizationContext previous = SynchronizationContext.Current;
            DispatcherContext dispatcher = new DispatcherContext();
            SynchronizationContext.SetSynchronizationContext(dispatcher);
            try
            {
                wizard.InvokeBackgroundWorker();
                // Runs the posted callbacks until the wizard moves to the summary page; after 60
                // seconds without getting there the test fails.
                Assert.True(dispatcher.RunUntil(() => wizard.CurrentPageIndex == 4, TimeSpan.FromSeconds(60)));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // The summary text is what the tests check for success or failure.
            return ((SummaryViewModel)wizard.Pages[4].ViewModel).SummaryText;
        }

        /// <summary>
        /// Runs the background worker's progress and completion one after another on the test's
        /// thread, in the order they were posted, as the dialog's dispatcher does.
        /// </summary>
        sealed class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Post may be called from the worker thread, and the blocking collection is
            /// thread-safe. It hands callbacks out first in, first out, so they run in the order
            /// posted.
            /// </summary>
            readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            /// <summary>
            /// Only Post is redirected; Send keeps the base behaviour and runs the callback at once
            /// on the calling thread.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Add(() => callback(state));
            }

            public bool RunUntil(Func<bool> done, TimeSpan timeout)
            {
                // One deadline covers the whole run, not each callback.
                DateTime end = DateTime.Now + timeout;
                while (!done())
                {
                    TimeSpan left = end - DateTime.Now;
                    // The time left is worked out again before every wait. For example, with 60
                    // seconds allowed and a callback taken after 59.5 seconds, the next wait lasts
                    // at most 0.5 seconds. When it runs out, or the deadline has already passed,
                    // the result is false.
                    if (left < TimeSpan.Zero || !posted.TryTake(out Action next, left))
                        return false;
                    // done is checked before each callback, so it returns true at once if already
                    // done, and callbacks still queued at that point never run.
                    next();
                }
                return true;
            }
        }

        IResultObject[] Instances(string className)
        {
            return connection.QueryProcessor.ExecuteQuery("SELECT * FROM " + className).Cast<IResultObject>().ToArray();
        }

        string BootImage(string id, int architecture, string version)
        {
            // Creates and saves a boot image with the given id, architecture and OS version, then
            // returns the id so a call can be passed inline where an id is expected.
            IResultObject image = connection.CreateInstance("SMS_BootImagePackage");
            image["PackageID"].StringValue = id;
            image["Name"].StringValue = "Boot image " + id;
            image["Architecture"].IntegerValue = architecture;
            image["ImageOSVersion"].StringValue = version;
            image.Put();
            return id;
        }

        [Fact]
        public void DownloadsTheChosenPackageAndRefusesOneWhoseChecksumDiffers()
        {
            // Putting the zip under site/<Component> makes the catalogue list it under that
            // component.
            DriverZip(Path.Combine(Folder("site/" + Component), "ucs-drivers-2.0.4.zip"));
            using (DownloadServer site = new DownloadServer(Path.Combine(folder, "site"), 18090, "cco-user", "cco-secret"))
            {
                // With the wrong password the server answers 401, so the list fails and the error
                // message names the site.
                DownloadViewModel download = new DownloadViewModel { CatalogueUrl = site.CatalogueUrl, UserName = "cco-user", Password = "wrong", PlatformSelected = "C240", ComponentName = Component };
                Assert.False(download.GetDownloadList());
                Assert.StartsWith("Unable to get the driver list from calranex.com", download.ErrorMessage);
                // The dialog returned no list; another operating system asks again and finds none.
                SaveZipViewModel noList = new SaveZipViewModel(true, true, connection) { DownloadVM = download, OSSelected = "Windows Server 2012" };
                Assert.Null(noList.DriverZipList);

                download.Password = "cco-secret";
                // The error message is passed so a failure shows why the list was not fetched.
                Assert.True(download.GetDownloadList(), download.ErrorMessage);
                CcoImageDetails image = Assert.Single(download.DownloadList);
                Assert.Equal(new[] { "ucs-drivers-2.0.4.zip", "2.0.4" }, new[] { image.ImageName, image.Version });
                // A component name absent from the same catalogue gives null, not an empty list.
                Assert.Null(Utilities.GetImageListByComponent(download.XmlResponse, null, new NetworkCredential(), "UCS SCU Windows 2012 Driver package for UCS C-Series Servers"));

                // A checksum that differs from the MD5 the server computed for the zip, so the
                // downloaded file must be refused.
                image.ChecksumMd5 = "0123456789ABCDEF0123456789ABCDEF";
                SaveZipViewModel saveZip = new SaveZipViewModel(true, true, connection) { DriverZip = image, DownloadPath = Folder("download") };
                string summary = Import(saveZip, BootImage("CAL00002", 9, "6.3.9600.16384"));
                Assert.Contains("Driver download from calranex.com failed", summary);
                // After the refused download no file stays in the download folder and no driver
                // package is created.
                Assert.Empty(Directory.GetFiles(saveZip.DownloadPath));
                Assert.Empty(Instances("SMS_DriverPackage"));
            }
        }

        [Fact]
        public void AcceptsALocalZipUntilTheSiteHasItsPackage()
        {
            // A local zip is chosen through the network share option instead of a download.
            SaveZipViewModel saveZip = new SaveZipViewModel(true, true, connection) { NetworkShare = true, FileName = DriverZip(Path.Combine(folder, "drivers.zip")) };
            // The indexer gives a field's validation message, and an empty string means the field
            // is valid.
            Assert.Equal(string.Empty, saveZip["FileName"]);
            Assert.True(saveZip.IsValidToMoveNext());
            // The page reports boot image version 6.3.9600 for this package.
            Assert.Equal("6.3.9600", saveZip.BootImageVersion);

            DriverPackageInformation information;
            // Validating with true gives the package information for a zip the site can take;
            // CreateDriverPackage then stores that package as if a previous import had.
            Utilities.ValidateZipFile(saveZip.FileName, true, out information);
            new ConfigMgrWrapper(connection).CreateDriverPackage(information);
            // Once the site has a package of that name, the same zip is refused and the page
            // cannot move on.
            Assert.Equal("Selected driver package is imported already in to configuration manager", saveZip["FileName"]);
            Assert.False(saveZip.IsValidToMoveNext());
        }

        [Fact]
        public void ZipRulesRefuseWhatIsNoDriverPackageAndPackagesTheSiteCannotTake()
        {
            DriverPackageInformation information;
            string zip = DriverZip(Path.Combine(folder, "drivers.zip"));
            // With false for the second argument the same valid zip is refused with the SP1
            // message.
            Assert.Equal("Windows Server 2012 drivers need Configuration Manager 2012 SP1 or later", Utilities.ValidateZipFile(zip, false, out information));
            string notZip = Path.Combine(folder, "notes.zip");
            File.WriteAllText(notZip, "not a zip");
            Assert.Equal("The selected file is not a readable driver zip file", Utilities.ValidateZipFile(notZip, true, out information));
            string otherZip = Path.Combine(folder, "other.zip");
            // Creating one entry and disposing the archive writes a valid zip with only
            // readme.txt, so it opens but has no DriverPackageInfo.xml.
            using (ZipFile.Open(otherZip, ZipArchiveMode.Create).CreateEntry("readme.txt").Archive) { }
            Assert.StartsWith("The selected zip file is not a driver package", Utilities.ValidateZipFile(otherZip, true, out information));
        }

        [Fact]
        public void SaveFoldersMustBeTwoDifferentShares()
        {
            // The two shares differ only in letter case and are still treated as the same, so both
            // fields carry the error.
            SaveDriverViewModel save = new SaveDriverViewModel { PackageSavePath = @"\\server\packages", DriverSavePath = @"\\SERVER\Packages" };
            Assert.Equal("The Driver Zip location and Driver Package location can't be same.", save["PackageSavePath"]);
            Assert.Equal("The Driver Zip location and Driver Package location can't be same.", save["DriverSavePath"]);
            Assert.False(save.IsValidToMoveNext());

            // A path that is not of the \\server\share form is refused.
            save.DriverSavePath = "/srv/drivers";
            Assert.Equal(@"Select a network share (\\server\share) for driver source", save["DriverSavePath"]);
            Assert.False(save.IsValidToMoveNext());

            // Two different shares clear the error on both fields, and the page can move on.
            save.DriverSavePath = @"\\server\drivers";
            Assert.Equal(string.Empty, save["DriverSavePath"]);
            Assert.True(save.IsValidToMoveNext());
        }

        [Theory]
        [InlineData("5.00.7711.0000", new[] { "Windows Server 2008 R2" })]
        [InlineData("5.00.7804.1000", new[] { "Windows Server 2008 R2", "Windows Server 2012" })]
        [InlineData("5.00.7958.1000", new[] { "Windows Server 2008 R2", "Windows Server 2012", "Windows Server 2012 R2" })]
        public void TheOperatingSystemsFollowTheSiteVersion(string siteVersion, string[] operatingSystems)
        {
            // The version string the wizard reads from the connection; each row pairs one version
            // with the operating systems expected for it.
            connection.NamedValueDictionary["ConnectedServerVersion"] = siteVersion;
            DriverImportWizardViewModel wizard = new DriverImportWizardViewModel();
            typeof(DriverImportWizardViewModel).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wizard, connection);
            bool isSP1 = (bool)typeof(DriverImportWizardViewModel).GetMethod("isSCCM2012SP1", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, null);
            // The R2 field is read only after isSCCM2012SP1 has been invoked on the same wizard.
            bool isR2 = (bool)typeof(DriverImportWizardViewModel).GetField("isSCCM2012R2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard);
            // The list is compared in order, so newer operating systems must follow older ones.
            Assert.Equal(operatingSystems, new SaveZipViewModel(isSP1, isR2, connection).OSList);
        }

        [Fact]
        public void ListsTheX64BootImagesOfTheChosenVersion()
        {
            // Two images share version 6.3.9600.16384 but only CAL00002 has architecture 9.
            // CAL00004 has architecture 9 with version 6.1.7600.16385.
            BootImage("CAL00002", 9, "6.3.9600.16384");
            BootImage("CAL00003", 0, "6.3.9600.16384");
            BootImage("CAL00004", 9, "6.1.7600.16385");
            SaveZipViewModel saveZip = new SaveZipViewModel(true, true, connection) { OSSelected = "Windows Server 2008 R2" };
            Assert.Equal(string.Empty, saveZip["OSSelected"]);
            // The version the page gives for Windows Server 2008 R2 selects only CAL00004.
            Assert.Equal(new[] { "CAL00004" }, new ConfigMgrWrapper(connection).GetBootImageListByArchitecture("9", saveZip.BootImageVersion).Keys);
            // The shorter version 6.3.9600 matches the stored 6.3.9600.16384, and the architecture
            // filter leaves out CAL00003.
            Assert.Equal(new[] { "CAL00002" }, new ConfigMgrWrapper(connection).GetBootImageListByArchitecture("9", "6.3.9600").Keys);

            // Back empties the page; filled again, ticking every image still ticks Select all.
            BootImageSelectionViewModel bootImages = new BootImageSelectionViewModel();
            bootImages.DriverInformationTable.Rows.Add("CAL00002", "Boot image", false);
            // Going back empties the table. CAL00004, added next, is therefore the only row, and
            // Rows[0] below is CAL00004, not CAL00002.
            Assert.True(bootImages.IsValidToMoveBack());
            bootImages.DriverInformationTable.Rows.Add("CAL00004", "Boot image", false);
            // Ticking the one remaining row ticks every row, so Select all turns on and CAL00004
            // is the only image selected.
            bootImages.DriverInformationTable.Rows[0]["Selected"] = true;
            Assert.True(bootImages.SelectAll);
            Assert.Equal(new[] { "CAL00004" }, bootImages.SelectedBootImage);
        }

        [Fact]
        public void ImportsTheDriversIntoAPackageAFolderAndTheBootImage()
        {
            // A local zip imported through the full wizard into the x64 boot image CAL00002.
            SaveZipViewModel saveZip = new SaveZipViewModel(true, true, connection) { NetworkShare = true, FileName = DriverZip(Path.Combine(folder, "drivers.zip")) };
            string summary = Import(saveZip, BootImage("CAL00002", 9, "6.3.9600.16384"));

            Assert.StartsWith("Driver Import Wizard completed Successfully", summary);
            Assert.Contains("calnet.inf to the package", summary);
            IResultObject package = Assert.Single(Instances("SMS_DriverPackage"));
            Assert.Equal(Package, package["Name"].StringValue);
            IResultObject[] drivers = Instances("SMS_Driver");
            // Both INF files become drivers, compared in name order.
            Assert.Equal(new[] { "calmgmt.inf", "calnet.inf" }, drivers.Select(d => d["DriverINFFile"].StringValue).OrderBy(n => n));
            // The content ids linked to the drivers must equal those linked to the package, so
            // every driver's content is in the package and nothing else is.
            Assert.Equal(Instances("SMS_CIToContent").Where(c => drivers.Any(d => d["CI_ID"].IntegerValue == c["CI_ID"].IntegerValue)).Select(c => c["ContentID"].IntegerValue).OrderBy(i => i),
                Instances("SMS_PackageToContent").Where(c => c["PackageID"].StringValue == package["PackageID"].StringValue).Select(c => c["ContentID"].IntegerValue).OrderBy(i => i));
            // One folder is created, named after the package, with ObjectType 25.
            IResultObject folderNode = Assert.Single(Instances("SMS_ObjectContainerNode"));
            Assert.Equal(new object[] { Package, 25 }, new object[] { folderNode["Name"].StringValue, folderNode["ObjectType"].IntegerValue });
            // The folder holds exactly the imported drivers, keyed by their CI_UniqueID.
            Assert.Equal(drivers.Select(d => d["CI_UniqueID"].StringValue).OrderBy(n => n), Instances("SMS_ObjectContainerItem")
                .Where(i => i["ContainerNodeID"].IntegerValue == folderNode["ContainerNodeID"].IntegerValue).Select(i => i["InstanceKey"].StringValue).OrderBy(n => n));

            IResultObject network = drivers.Single(d => d["DriverClass"].StringValue == "Net");
            // The %CAL% token in the INF's Provider was resolved through its Strings section.
            Assert.Equal("Calranex", network["DriverProvider"].StringValue);
            IResultObject bootImage = Assert.Single(Instances("SMS_BootImagePackage"));
            // Only the Net class driver is referenced by the boot image, with the same id and
            // source path as the driver.
            IResultObject referenced = Assert.Single(bootImage.GetArrayItems("ReferencedDrivers"));
            Assert.Equal(new object[] { network["CI_ID"].IntegerValue, network["ContentSourcePath"].StringValue }, new object[] { referenced["ID"].IntegerValue, referenced["SourcePath"].StringValue });
            // The boot image's source version is 1 after the import.
            Assert.Equal(1, bootImage["SourceVersion"].IntegerValue);
            // The network driver is in exactly one category, named for Windows PE drivers (x64).
            string category = Assert.Single(network["CategoryInstance_UniqueIDs"].StringArrayValue);
            Assert.Equal("Calranex UCS Windows PE Drivers (x64)", Instances("SMS_CategoryInstance")
                .Single(c => c["CategoryInstance_UniqueID"].StringValue == category)["LocalizedCategoryInstanceName"].StringValue);
        }
    }
}
