using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calranex.Integration.Common;
using Calranex.Integration.TaskManager.Model;
using Calranex.Integration.TaskManager.View;
using System.Windows.Input;
using Calranex.Integration.UI.Common.Command;
using Calranex.Integration.Types;
using System.Collections;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Data;
using Calranex.Integration.XMLAPIUtils;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System.Timers;

namespace Calranex.Integration.TaskManager.ViewModel
{
    /// <summary>
    /// This class represents the TaskManager View Model
    /// </summary>
    public class TaskManagerViewModel : NotifyPropertyChanged
    {
        #region Private Data

        /// <summary>
        /// Tasks view
        /// </summary>
        private ICollectionView _tasksView;
        /// <summary>
        /// -1 means no row is selected, which keeps the server buttons disabled until the view sets
        /// an index.
        /// </summary>
        private int _selectedTaskIndex = -1;
        private string _filterString = String.Empty;

        private Dictionary<string, CalranexUCSServer> _serverList;
        private System.Timers.Timer taskTimer;
        /// <summary>
        /// The context of the thread that made this view model, the dialog's; the tasks view is
        /// made on it, since a collection view belongs to the thread it is made on.
        /// </summary>
        private SynchronizationContext _uiContext;

        #endregion Private Data

        /// <summary>
        /// Ctor
        /// </summary>
        public TaskManagerViewModel()
        {
            UpdateTasksBgWorker = new BackgroundWorker();
            _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

            // Initialize and start the timer
            double timerInterval = Properties.Settings.Default.TimeIntervalToRefreshTasksGrid;
            // The setting is in seconds, with a floor of 15. For example, 5 becomes 15, giving a
            // 15000 ms timer, while 30 stays 30 and gives 30000 ms.
            if(timerInterval*1000 < 15000)
            {
                timerInterval = 15;
            }
            this.taskTimer = new System.Timers.Timer(timerInterval * 1000);
            this.taskTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.taskTimer_Elapsed);
            // The timer starts firing now. Elapsed runs on a thread-pool thread, not the UI
            // thread.
            this.taskTimer.Enabled = true;
            
            // This entry has no TaskType of its own; ShowTasks recognises it by name instead.
            AllTasksCategory = new TaskCategory() { Name = "All Tasks", Uri = null, ShowTasksHandler = ShowTasks };

            
             
            UpdateTasksBgWorker.WorkerReportsProgress = false;
            UpdateTasksBgWorker.WorkerSupportsCancellation = false;
            UpdateTasksBgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(UpdateTasksBgWorker_DoWork);
            // The first load runs right away instead of waiting one full timer interval.
            if (!UpdateTasksBgWorker.IsBusy)
                UpdateTasksBgWorker.RunWorkerAsync();
        }

        private void UpdateTasksBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread. GetAllTasks logs its own exceptions, so a failed fetch
            // leaves the previous list and view in place.
            GetAllTasks();
        }



        private void taskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives while a load is still running is skipped rather than queued,
            // since calling RunWorkerAsync on a busy worker throws.
            if (!UpdateTasksBgWorker.IsBusy)
            {
                UpdateTasksBgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the two buttons can be enabled or not
        /// </summary>
        public Boolean EnableServerButtons { get; set; }

        /// <summary>
        /// Gets or Sets a flag indicating whether the delete task button should be enabled or not
        /// </summary>
        private bool _enableDeleteTask = false;
        public bool EnableDeleteTask
        {
            get
            {
                // With a task selected, the result comes from that task's status and overwrites
                // the stored value. The value set through the setter applies only when no task is
                // selected.
                if (this._selectedTask != null)
                {
                    // New and in-progress tasks cannot be deleted. Any other status, such as
                    // completed or failed, can be.
                    if (this.SelectedTask.TaskStatus == TaskStatus.InProgress.ToString() || this.SelectedTask.TaskStatus == TaskStatus.New.ToString())
                    {
                        _enableDeleteTask = false;
                    }
                    else
                    {
                        _enableDeleteTask = true;
                    }
                }

                return _enableDeleteTask;
            }
            set
            {
                this._enableDeleteTask = value;
                OnPropertyChanged("EnableDeleteTask");
            }
        }
        /// <summary>
        /// Gets and Sets the status of the selected task
        /// </summary>
        private ConfigurationTaskStatus _selectedTask;

        public ConfigurationTaskStatus SelectedTask
        {
            get
            {
                return _selectedTask;
            }
            set
            {
                // SelectedServer and EnableDeleteTask are both derived from the selected task, so
                // their change notices are raised here too.
                _selectedTask = value;
                OnPropertyChanged("SelectedTask");
                OnPropertyChanged("SelectedServer");
                OnPropertyChanged("EnableDeleteTask");
            }

        }

        /// <summary>
        /// Gets or Sets the ServerID attribute
        /// </summary>
        public String ServerId { get; set; }

        /// <summary>
        /// Gets or Sets the TaskList property
        /// </summary>
        private ObservableCollection<ConfigurationTaskStatus> _taskList;

        public ObservableCollection<ConfigurationTaskStatus> TaskList
        {
            get
            {
                return _taskList;
            }
            set
            {
                _taskList = value;
                OnPropertyChanged("TaskList");
            }
        }

        /// <summary>
        /// Gets or Sets the SelectedTaskIndex property
        /// </summary>
        public int SelectedTaskIndex
        {
            get
            {
                return _selectedTaskIndex;
            }

            set
            {
                _selectedTaskIndex = value;

                // Any non-negative index enables the remote console and web page buttons; -1
                // disables them.
                if (_selectedTaskIndex >= 0)
                {
                    EnableServerButtons = true;
                }
                else
                {
                    EnableServerButtons = false;
                }

                OnPropertyChanged("SelectedTaskIndex");
                OnPropertyChanged("EnableServerButtons");

            }
        }

        /// <summary>
        /// Gets or Sets the AllTasksCategory property
        /// </summary>
        private TaskCategory _allTasksCategory;
        public TaskCategory AllTasksCategory
        {
            get
            {
                return _allTasksCategory;
            }
            set
            {
                _allTasksCategory = value;
                OnPropertyChanged("AllTasksCategory");
            }
        }

        /// <summary>
        /// Gets the list of task categories
        /// </summary>
        public List<TaskCategory> TaskCategories
        {
            get
            {
                // Every read builds a new list of new category objects, none of them selected.
                List<TaskCategory> taskCategories = new List<TaskCategory>();

                taskCategories.Add(new TaskCategory
                {                    
                    Name = "In Progress",
                    TaskType = TaskStatus.InProgress,
                    Uri = new Uri("pack://application:,,,/Calranex.Integration.UI.Common;component/Resources/Running.png"),
                    ShowTasksHandler = ShowTasks
                });

                taskCategories.Add(new TaskCategory
                {
                    Name = "Completed",
                    TaskType = TaskStatus.Completed,
                    Uri = new Uri("pack://application:,,,/Calranex.Integration.UI.Common;component/Resources/AlertNormal.png"),
                    ShowTasksHandler = ShowTasks
                });

                taskCategories.Add(new TaskCategory
                {
                    Name = "Failed",
                    TaskType = TaskStatus.Error,
                    Uri = new Uri("pack://application:,,,/Calranex.Integration.UI.Common;component/Resources/Reject.png"),
                    ShowTasksHandler = ShowTasks
                });

                return taskCategories;
            }
        }

        /// <summary>
        /// Gets or Sets the view of the tasks
        /// </summary>
        public ICollectionView Tasks
        {
            get { return _tasksView; }
            set
            {
                _tasksView = value;
                OnPropertyChanged("Tasks");
            }
        }

        /// <summary>
        /// Gets or Sets the FilterString property
        /// </summary>
        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                OnPropertyChanged("FilterString");
                // This re-runs TaskFilter over the current view. Before the first load
                // finishes there is no view to refresh.
                if(_tasksView != null)
                    _tasksView.Refresh();
            }
        }

         
        /// <summary>
        /// Gets the server to which the selected task belongs to
        /// </summary>
        public CalranexUCSServer SelectedServer
        {
            get
            {
                // The server is looked up on every read from the cache that UpdateServerList
                // fills. A task without a server ID, which the cache skips, has no server.
                if (SelectedTask != null && SelectedTask.ServerID != null)
                    return _serverList[SelectedTask.ServerID];
                else
                    return null;
            }
            set
            {
                _selectedServer = value;
                OnPropertyChanged("SelectedServer");
            }
        }

        public delegate void CloseButtonHandlerDelegate();
        public CloseButtonHandlerDelegate CloseButtonHandler;

        private BackgroundWorker UpdateTasksBgWorker;
        private CalranexUCSServer _selectedServer;

        #region Commands
        private ICommand _launchKVMConsoleCommand;
        private ICommand _launchCIMCWebGUICommand;
        private ICommand _closeCommand;
        private ICommand _deleteTaskCommand;
        

        /// <summary>
        /// Gets a command to launch the CIMC KVM Console
        /// </summary>
        public ICommand LaunchKVMConsoleCommand
        {
            get
            {
                if (_launchKVMConsoleCommand == null)
                    _launchKVMConsoleCommand = new CustomCommand(() => LaunchKVMConsole(), true);
                return _launchKVMConsoleCommand;
            }
            
        }

        /// <summary>
        /// Gets a command to launch the CIMC Web UI
        /// </summary>
        public ICommand LaunchCIMCWebGUICommand
        {
            get
            {
                if (_launchCIMCWebGUICommand == null)
                    _launchCIMCWebGUICommand = new CustomCommand(() => LaunchCIMCWebGUI(), true);
                return _launchCIMCWebGUICommand;
            }
        }

        /// <summary>
        /// Gets a command to close this dialog
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new CustomCommand(() => Close(), true);
                return _closeCommand;
            }
        }

        /// <summary>
        /// Gets a command to delete a task
        /// </summary>
        public ICommand DeleteTaskCommand
        {
            get
            {
                if (_deleteTaskCommand == null)
                    _deleteTaskCommand = new CustomCommand(() => DeleteTask(), true);
                return _deleteTaskCommand;
            }
        }
        #endregion Commands

        /// <summary>
        /// Gets all the configuration tasks
        /// </summary>
        private void GetAllTasks()
        {
            try
            {
                IList<ConfigurationTaskStatus> tasks = ExecutionContextData.Instance.CMWrapper.GetAllTasks();

                // A null result is treated as an empty list.
                if (tasks != null)
                {
                    TaskList = new ObservableCollection<ConfigurationTaskStatus>(tasks);
                }
                else
                {
                    TaskList = new ObservableCollection<ConfigurationTaskStatus>();
                }

                UpdateServerList();

                // The filter is reattached to the new collection's default view on every load, so
                // the chosen category survives each refresh. The view is made on the dialog's thread.
                _uiContext.Send(delegate
                {
                    Tasks = CollectionViewSource.GetDefaultView(TaskList);
                    Tasks.Filter = new Predicate<object>(TaskFilter);
                }, null);
            }
            catch(Exception ex)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while updating the configuration tasks", ex);
            }
        }

        /// <summary>
        /// Updates the server list
        /// </summary>
        private void UpdateServerList()
        {
            // The cache is kept across refreshes and entries are never removed. Each server is
            // looked up only the first time one of its tasks appears.
            if (_serverList == null)
                this._serverList = new Dictionary<string, CalranexUCSServer>();
            
            foreach (ConfigurationTaskStatus task in TaskList)
            {
                // Tasks with no server ID are skipped, and an ID that is already cached is not
                // queried again.
                if (task.ServerID != null && !_serverList.ContainsKey(task.ServerID))
                {
                    CalranexUCSServer server = ExecutionContextData.Instance.CMWrapper.GetSystemByResourceID(task.ServerID);
                    _serverList.Add(task.ServerID, server);
                }
            }
        }

        #region Methods used by View

        /// <summary>
        /// Shows a subset of the tasks based on a category
        /// </summary>
        /// <param name="type">The tasks type to be shown</param>
        public void ShowTasks(object type)
        {
            // The selection is cleared on a category change because the selected task may not pass
            // the new filter.
            SelectedTask = null;
            EnableDeleteTask = false;
            TaskCategory category = (TaskCategory)type;

            // The all-tasks entry is recognised by its name, because it never sets TaskType.
            if (category.Name.Contains("All Tasks"))
            {
                FilterString = "All Tasks";
            }
            else
            {
                FilterString = category.TaskType.ToString();
            }

            // The setter above raised this notice with false. Raising it again makes bindings
            // re-read the getter now that the selection is cleared.
            OnPropertyChanged("EnableDeleteTask");
        }

        private bool TaskFilter(object item)
        {
            // "All Tasks" lets every item through. Any other filter is an enum name matched
            // against the task's status text as a substring, so "Error" matches any status
            // containing "Error".
            if (_filterString.Equals("All Tasks"))
                return true;

            ConfigurationTaskStatus task = item as ConfigurationTaskStatus;
            return task.TaskStatus.Contains(_filterString);
        }

        /// <summary>
        /// Launches the KVM console for a given server
        /// </summary>
        private void LaunchKVMConsole()
        {
            if (SelectedServer == null)
            {
                string message = Properties.Resources.SelectAValidCalranexUCSCSeriesServerToLaunchK;
                System.Windows.Forms.MessageBox.Show(message, Calranex.Integration.TaskManager.Properties.Resources.LaunchKVMConsole
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                CIMCApplicationLogger.Instance.LogInfo(message);
                return;
            }
            //Get the JRE installed in the machine. First check for the 64 bit JRE.
            bool atleastOneJREvalid = Calranex.Integration.Common.Utilities.IsJREVersionValid(true);
            if (atleastOneJREvalid)
            {
                ExecutionContextData.Instance.Is64BitJRE = true;
                this.CreateLaunchKVMThread();
            }
            else
            {
                atleastOneJREvalid = Calranex.Integration.Common.Utilities.IsJREVersionValid(false);
                if (atleastOneJREvalid)
                {
                    ExecutionContextData.Instance.Is64BitJRE = false;
                    this.CreateLaunchKVMThread();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.JREError, Calranex.Integration.TaskManager.Properties.Resources.LaunchKVMConsole
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
        }

        void CreateLaunchKVMThread()
        {
            Thread launchThread = new Thread(LaunchKVM);
            // As a background thread, the launch keeps the UI responsive and does not keep the
            // process alive on exit.
            launchThread.IsBackground = true;
            // The server selected at the click is handed to the thread, since the selection may
            // change before the thread reads it.
            launchThread.Start(SelectedServer);
        }


        void LaunchKVM(object selectedServer)
        {
            CalranexUCSServer server = (CalranexUCSServer)selectedServer;
            string message = XMLAPIUtils.XMLAPIUtils.LaunchKVMConsole(server.SerialTag, server.IPAddress, server.Credentials, ExecutionContextData.Instance.Is64BitJRE);

            if (!String.IsNullOrEmpty(message))
            {
                System.Windows.Forms.MessageBox.Show(message, Calranex.Integration.TaskManager.Properties.Resources.LaunchKVMConsole
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Launch Calranex IMC Web GUI
        /// </summary>
        private void LaunchCIMCWebGUI()
        {
            string returnMessage = string.Empty;

            if (SelectedServer == null)
            {
                returnMessage = Properties.Resources.SelectAValidCalranexUCSCSeriesServerToLaunchC;
                System.Windows.Forms.MessageBox.Show(returnMessage, Calranex.Integration.TaskManager.Properties.Resources.LaunchCIMCWebUI
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                CIMCApplicationLogger.Instance.LogInfo(returnMessage);
                return;
            }

            // Get the IP addres and Port details.
            bool isHttp = !SelectedServer.Credentials.IsSecure;
            string cimcUrl = String.Format("{0}://{1}{2}", isHttp ? "http" : "https", SelectedServer.IPAddress,
               (isHttp && SelectedServer.Credentials.Port.Equals("80")) || (!isHttp && SelectedServer.Credentials.Port.Equals("443"))
               ? "" : ":" + SelectedServer.Credentials.Port);

            returnMessage = Calranex.Integration.Common.Utilities.LaunchCIMCWebUI(SelectedServer.SerialTag, cimcUrl);

            if (!String.IsNullOrEmpty(returnMessage))
            {
                System.Windows.Forms.MessageBox.Show(returnMessage, Calranex.Integration.TaskManager.Properties.Resources.LaunchCIMCWebUI
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


        }

        /// <summary>
        /// Close window
        /// </summary>
        private void Close()
        {
            // Only a Yes answer closes. The handler must already be attached, as SetDataContext
            // does, or this call throws.
            if (System.Windows.MessageBox.Show(Properties.Resources.Areyousureyouwanttoclose,
                 Properties.Resources.CalranexUCSTaskManagerHeader, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                CloseButtonHandler();
            }
        }

        /// <summary>
        /// Delete the current task
        /// </summary>
        private void DeleteTask()
        {
            if (SelectedTask == null)
                return;

            if (System.Windows.MessageBox.Show(Properties.Resources.Areyousureyouwanttodelete,
                 Properties.Resources.CalranexUCSTaskManagerHeader, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ExecutionContextData.Instance.CMWrapper.DeleteConfigurationTask(SelectedTask.TaskId);

                // The reload makes the deleted task disappear from the list. If a load is already
                // running, a later timer tick picks up the change instead.
                if (!UpdateTasksBgWorker.IsBusy)
                    UpdateTasksBgWorker.RunWorkerAsync();
            }
        }

        #endregion Methods used by View
    }
}
