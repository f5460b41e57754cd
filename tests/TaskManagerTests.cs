/*
 * Exercises the task manager against a site loaded from site.xml: reading tasks and the systems
 * they name, filtering by status category, deleting finished tasks, and launching the KVM console
 * and the web UI of a task's server. The static constructor registers the pack URI scheme before
 * any icon is built, and each instance connects and installs its connection on
 * ExecutionContextData before a test runs. Load waits for the view model's own background refresh
 * before a test reads TaskList. The KVM test registers a Java runtime under the local machine key
 * with RegisterJava; Dispose removes that key and the temporary Java home.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calranex.Integration.Common;
using Calranex.Integration.TaskManager.Model;
using Calranex.Integration.TaskManager.ViewModel;
using Calranex.Integration.Types;
using Cimc;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.Win32;
using Xunit;

namespace Calranex.Tests
{
    public class TaskManagerTests : IDisposable
    {
        const string JavaKey = @"SOFTWARE\JavaSoft\Java Runtime Environment";
        readonly WqlConnectionManager connection = new WqlConnectionManager();
        /// <summary>
        /// A new directory name for each test instance, so runs do not share the recorded file.
        /// </summary>
        readonly string javaHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        static TaskManagerTests()
        {
            // WPF registers the pack scheme of the category icons when it starts; Mono has no WPF.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
        }

        public TaskManagerTests()
        {
            // site.xml provides the four tasks and the systems the tests read.
            connection.Connect("site.xml");
            ExecutionContextData.Instance.SetConnectionManager(connection);
        }

        public void Dispose()
        {
            // The false argument lets this pass when no test registered Java.
            Registry.LocalMachine.DeleteSubKeyTree(JavaKey, false);
            if (Directory.Exists(javaHome))
                Directory.Delete(javaHome, true);
        }

        /// <summary>
        /// The view model once its first refresh has loaded the site's tasks and their servers. Made
        /// with no synchronization context, the refresh makes its view inline; Mono has no WPF, so
        /// that fails and is logged, where xunit's context would fail the test with it.
        /// </summary>
        static TaskManagerViewModel Load()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            TaskManagerViewModel taskManager = new TaskManagerViewModel();
            // The refresh worker is private and found by name; a rename makes GetField return null
            // and every test that loads fails here.
            BackgroundWorker refresh = (BackgroundWorker)typeof(TaskManagerViewModel).GetField("UpdateTasksBgWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(taskManager);
            // IsBusy turns false once the first refresh has finished, after which TaskList holds
            // the site's tasks.
            Assert.True(SpinWait.SpinUntil(() => !refresh.IsBusy, TimeSpan.FromSeconds(30)));
            return taskManager;
        }

        static ConfigurationTaskStatus Task(TaskManagerViewModel taskManager, int id)
        {
            // Single throws when the ID is missing or repeated.
            return taskManager.TaskList.Single(task => task.TaskId == id);
        }

        [Fact]
        public void ReadsTheTasksAndTheirServers()
        {
            IList<ConfigurationTaskStatus> tasks = ExecutionContextData.Instance.CMWrapper.GetAllTasks();
            // Tasks come back in this order; the third, with status Error, names server 16777221.
            Assert.Equal(new[] { "Completed", "InProgress", "Error", "New" }, tasks.Select(t => t.TaskStatus));
            Assert.Equal("16777221", tasks[2].ServerID);

            CalranexUCSServer server = ExecutionContextData.Instance.CMWrapper.GetSystemByResourceID("16777220");
            Assert.Equal(new object[] { "FCH1234V0AB", "127.0.0.11", "admin", "password", false, "8080" },
                new object[] { server.SerialTag, server.IPAddress, server.Credentials.UserName, server.Credentials.Password, server.Credentials.IsSecure, server.Credentials.Port });
            // Server 16777221 has no system in the site, so the lookup gives null rather than
            // throwing.
            Assert.Null(ExecutionContextData.Instance.CMWrapper.GetSystemByResourceID("16777221"));
        }

        [Fact]
        public void ACategoryShowsTheTasksOfItsStatus()
        {
            TaskManagerViewModel taskManager = Load();
            MethodInfo filter = typeof(TaskManagerViewModel).GetMethod("TaskFilter", BindingFlags.NonPublic | BindingFlags.Instance);
            // Applies the view's private filter to every task and keeps the IDs it lets through.
            Func<int[]> shown = () => taskManager.TaskList.Where(task => (bool)filter.Invoke(taskManager, new object[] { task })).Select(task => task.TaskId).ToArray();

            var categories = taskManager.TaskCategories.ToDictionary(category => category.Name);
            // Selecting a category changes what the filter passes: Failed shows the Error task,
            // and the New task only appears under all tasks.
            categories["Failed"].IsSelected = true;
            Assert.Equal(new[] { 3 }, shown());
            categories["In Progress"].IsSelected = true;
            Assert.Equal(new[] { 2 }, shown());
            categories["Completed"].IsSelected = true;
            Assert.Equal(new[] { 1 }, shown());
            taskManager.AllTasksCategory.IsSelected = true;
            Assert.Equal(new[] { 1, 2, 3, 4 }, shown());
        }

        [Fact]
        public void OnlyAFinishedTaskCanBeDeleted()
        {
            TaskManagerViewModel taskManager = Load();
            // Tasks 1 and 3 are Completed and Error and may be deleted; 2 and 4, InProgress and
            // New, may not.
            foreach (var expected in new Dictionary<int, bool> { { 1, true }, { 2, false }, { 3, true }, { 4, false } })
            {
                taskManager.SelectedTask = Task(taskManager, expected.Key);
                Assert.Equal(expected.Value, taskManager.EnableDeleteTask);
            }

            Assert.True(ExecutionContextData.Instance.CMWrapper.DeleteConfigurationTask(1));
            // The deleted task is gone from what the site returns, and the rest keep their order.
            Assert.Equal(new[] { 2, 3, 4 }, ExecutionContextData.Instance.CMWrapper.GetAllTasks().Select(t => t.TaskId));
        }

        /// <summary>A Java runtime whose Java Web Start records the file it is given.</summary>
        string RegisterJava()
        {
            // javaws.exe is a shell script that writes its first argument to the file "opened" in
            // the Java home.
            string javaWebStart = Path.Combine(Directory.CreateDirectory(Path.Combine(javaHome, "bin")).FullName, "javaws.exe");
            File.WriteAllText(javaWebStart, "#!/bin/sh\necho \"$1\" > \"" + Path.Combine(javaHome, "opened") + "\"\n");
            // Without the execute bit the script could not be started as a program.
            Process.Start("chmod", "+x \"" + javaWebStart + "\"").WaitForExit();
            using (RegistryKey runtimes = Registry.LocalMachine.CreateSubKey(JavaKey))
            using (RegistryKey runtime = runtimes.CreateSubKey("1.8"))
            {
                // CurrentVersion names the subkey that holds JavaHome.
                runtimes.SetValue("CurrentVersion", "1.8");
                runtime.SetValue("JavaHome", javaHome);
            }
            return Path.Combine(javaHome, "opened");
        }

        [Fact]
        public void LaunchesTheKVMConsoleWithTheRegisteredJavaRuntime()
        {
            var server = new Dictionary<string, string> { { "serial", "FCH1234V0AB" } };
            // Built with the address, port and credentials of system 16777220, the server of task
            // 2.
            using (new CimcServer("127.0.0.11", 8080, "admin", "password", server))
            {
                TaskManagerViewModel taskManager = Load();
                taskManager.SelectedTask = Task(taskManager, 2);

                List<Form> messages = new List<Form>();
                using (Form host = new Form())
                    Forms.WhileModal(host, () => taskManager.LaunchKVMConsoleCommand.Execute(null), message => { messages.Add(message); message.Close(); });
                // Before any runtime is registered, the launch must show exactly one message.
                Assert.Single(messages);

                string opened = RegisterJava();
                // The registered runtime passes the check for true and fails it for false.
                Assert.True(Utilities.IsJREVersionValid(true));
                Assert.False(Utilities.IsJREVersionValid(false));
                taskManager.LaunchKVMConsoleCommand.Execute(null);
                // The script runs apart from the test, so the file is polled until it exists and
                // holds text.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && new FileInfo(opened).Length > 0, TimeSpan.FromSeconds(30)));
                Assert.True(ExecutionContextData.Instance.Is64BitJRE);
                // The recorded argument is the path of the file handed to Java Web Start, which
                // must name the console of this server.
                Assert.Contains("KVM Console FCH1234V0AB", File.ReadAllText(File.ReadAllText(opened).Trim()));

                // The wrong password gives an error string instead of a launch.
                Assert.StartsWith("Unable to launch the KVM console of FCH1234V0AB: Authorization required",
                    Integration.XMLAPIUtils.XMLAPIUtils.LaunchKVMConsole("FCH1234V0AB", "127.0.0.11", new CIMCCredentials("admin", "wrong", false, "8080"), true));
            }
        }

        [Fact]
        public void TheWebPageOfAServerWithoutAnAddressIsNotOpened()
        {
            Assert.Equal("The Calranex IMC of FCH1234V0AB has no valid address (https://)", Utilities.LaunchCIMCWebUI("FCH1234V0AB", "https://"));

            TaskManagerViewModel taskManager = Load();
            taskManager.SelectedTask = Task(taskManager, 3);
            // Task 3's server has no system in the site, so there is no selected server and the
            // launch shows one message instead of opening a page.
            Assert.Null(taskManager.SelectedServer);
            List<Form> messages = new List<Form>();
            using (Form host = new Form())
                Forms.WhileModal(host, () => taskManager.LaunchCIMCWebGUICommand.Execute(null), message => { messages.Add(message); message.Close(); });
            Assert.Single(messages);
            // A task without a server ID has no server either.
            taskManager.SelectedTask = new ConfigurationTaskStatus();
            Assert.Null(taskManager.SelectedServer);
        }
    }
}
