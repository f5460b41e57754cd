/*
 * Backs the pool list view: it loads the configuration pools once through the shared CMWrapper and
 * exposes them as an observable collection together with commands for create, edit, delete and
 * close. Each pool row carries the same edit and delete commands, and these act on SelectedPool,
 * guarded by SelectedPoolIndex. Creating and editing both open a modal per-type editor chosen by
 * the pool type. When that editor closes, any pool left with empty PoolData is dropped from the
 * list, which also discards a new pool that was never filled in. Closing is delegated to whoever
 * subscribed to CloseButtonHandler.
 */
using Calranex.Integration.PoolManager.Model;
using Calranex.Integration.PoolManager.View;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.Command;
using Calranex.Integration.UI.Common.View.ConfigurationPools;
using Calranex.Integration.UI.Common.ViewModel.ConfigurationPools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Calranex.Integration.ConfigurationManager;


namespace Calranex.Integration.PoolManager.ViewModel
{
    public class ConfigurationPoolManagerViewModel : NotifyPropertyChanged
    {
        public delegate void CloseButtonHandlerDelegate();
        public CloseButtonHandlerDelegate CloseButtonHandler;
        ICommand _closeCommand;
        ICommand _editPool;
        ICommand _newPool;
        ICommand _deletePool;
        /// <summary>
        /// Starts at -1 so the edit and delete buttons stay disabled until the view selects a row.
        /// </summary>
        private int _selectedPoolIndex = -1;
        public bool EnableEditButton { get; set; }
        public bool EnableDeleteButton { get; set; }
        public ObservableCollection<CalranexConfigurationPool> ConfigurationPools { get; set; }
        public CalranexConfigurationPool SelectedPool { get; set; }
        public string ServerId { get; set; }
        Dictionary<String, ConfigurationPoolType> _poolTypeList;

        /// <summary>
        /// Any index of 0 or more enables both edit and delete, and a negative index disables them.
        /// The two Enable properties raise no notifications of their own, so all three
        /// notifications are raised here to keep the bindings current.
        /// </summary>
        public int SelectedPoolIndex
        {
            set
            {
                _selectedPoolIndex = value;
                if (_selectedPoolIndex >= 0)
                {
                    this.EnableDeleteButton = true;
                    this.EnableEditButton = true;
                }
                else
                {
                    this.EnableDeleteButton = false;
                    this.EnableEditButton = false;
                }
                OnPropertyChanged("SelectedPoolIndex");
                OnPropertyChanged("EnableDeleteButton");
                OnPropertyChanged("EnableEditButton");
            }
            get
            {
                return _selectedPoolIndex;
            }
        }
        public ConfigurationPoolManagerViewModel()
        {
            // Runs in the constructor, so the connection must already be set in
            // ExecutionContextData before this view model is created.
            List<CalranexConfigurationPool> loadedPools = ExecutionContextData.Instance.CMWrapper.GetConfigurationPoolsList();
            // A null result is shown as an empty list rather than left null, so the view and the
            // Add and Remove calls always have a collection to work on.
            if (loadedPools != null)
            {
                this.ConfigurationPools = new ObservableCollection<CalranexConfigurationPool>(loadedPools);
                foreach (CalranexConfigurationPool item in this.ConfigurationPools)
                {
                    // Gives every row the shared command instances, so row buttons run the same
                    // edit and delete logic as the toolbar buttons.
                    item.EditPool = this.EditPool;
                    item.DeletePool = this.DeletePool;
                }
            }
            else
            {
                this.ConfigurationPools = new ObservableCollection<CalranexConfigurationPool>();
            }
        }

        /// <summary>
        /// Each command is created on first access and then cached, so bindings and pool rows all
        /// share one instance.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new CustomCommand(() => { this.Close(); });
                return _closeCommand;
            }
        }

        /// <summary>
        /// Requires a subscriber to CloseButtonHandler; the hosting form adds its Close method
        /// before the view is shown.
        /// </summary>
        void Close()
        {
            CloseButtonHandler();
        }

        public ICommand EditPool
        {
            get
            {
                if (_editPool == null)
                    _editPool = new CustomCommand(() => { this.EditConfigurationPool(); });
                return _editPool;
            }
        }
        public ICommand NewPool
        {
            get
            {
                if (_newPool == null)
                    _newPool = new CustomCommand(() => { this.CreateConfigurationPool(); });
                return _newPool;
            }
        }

        public ICommand DeletePool
        {
            get
            {
                if (_deletePool == null)
                    _deletePool = new CustomCommand(() => { this.DeleteConfigurationPool(); });
                return _deletePool;
            }
        }

        /// <summary>
        /// Does nothing without a selection. With a selection it asks for confirmation, then
        /// deletes the pool by ID in the backend.
        /// </summary>
        void DeleteConfigurationPool()
        {
            if (SelectedPoolIndex >= 0)
            {
                if (MessageBox.Show(Properties.Resources.DeleteConfirmation, Properties.Resources.CalranexUCSPoolsManagerHeader, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    bool result = ExecutionContextData.Instance.CMWrapper.DeleteConfigurationPool(this.SelectedPool.ID);
                    if (result)
                    {
                        // The pool is removed from the visible list only after the backend reports
                        // success; on failure the list is left unchanged and an error is shown.
                        this.ConfigurationPools.Remove(this.SelectedPool);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.ErrorWhileDeletingTheProfileFromTheDatabas, Properties.Resources.CalranexUCSPoolsManagerHeader, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the display names offered in the new-pool dialog to pool types. It is built on
        /// first use and then reused.
        /// </summary>
        Dictionary<string, ConfigurationPoolType> PoolTypeList
        {
            get
            {
                if (_poolTypeList == null)
                {
                    _poolTypeList = new Dictionary<string, ConfigurationPoolType>();
                    _poolTypeList.Add("IP Pool", ConfigurationPoolType.IpPool);
                    _poolTypeList.Add("MAC Pool", ConfigurationPoolType.MacPool);
                    _poolTypeList.Add("World Wide Node Name (WWNN) Pool", ConfigurationPoolType.WwnnPool);
                    _poolTypeList.Add("World Wide Port Name (WWPN) Pool", ConfigurationPoolType.WwpnPool);
                }
                return _poolTypeList;
            }
        }

        void CreateConfigurationPool()
        {
            var createNewPoolWindow = new CreateNewPool(PoolTypeList);
            // ShowDialog returns a nullable bool, so both false and null (the dialog was
            // dismissed) skip creation.
            if (createNewPoolWindow.ShowDialog() == true)
            {
                ConfigurationPoolType poolType = createNewPoolWindow.SelectedPoolType;
                if (poolType == ConfigurationPoolType.None)
                {
                    MessageBox.Show("Select a valid Pool type to create", Properties.Resources.CalranexUCSPoolsManagerHeader, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The new pool starts with empty PoolData, so it survives only if the editor
                // opened below fills it in.
                CalranexConfigurationPool newPool = new CalranexConfigurationPool()
                {
                    PoolType = poolType,
                    EditPool = this.EditPool,
                    DeletePool = this.DeletePool,
                    PoolData = string.Empty,
                    ExtraData = string.Empty,
                    Name = "New Pool"
                };
                // The pool is added before the editor opens, so the name list passed to the editor
                // includes this pool's own name.
                this.ConfigurationPools.Add(newPool);
                LaunchConfigurationEditor(newPool);
            }
        }
        /// <summary>
        /// Opens a modal editor for one pool. The view model is chosen by pool type, and each
        /// receives the names of every listed pool of that same type. For example, with pools A
        /// (IP), B (MAC) and C (IP), editing an IP pool passes ["A", "C"]. WWNN and WWPN pools
        /// share WwnWwpViewModel but receive separate name lists.
        /// </summary>
        void LaunchConfigurationEditor(CalranexConfigurationPool pool)
        {
            ConfigurationPoolType type = pool.PoolType;
            CommonPoolView configurationView = new CommonPoolView();
            {
                switch (type)
                {
                    case ConfigurationPoolType.IpPool:
                        var ipViewModel = new IpAddressPoolViewModel(pool, new ObservableCollection<string>(
                            this.ConfigurationPools.Where(i => ConfigurationPoolType.IpPool == i.PoolType).Select(x => x.Name)),
                            ExecutionContextData.Instance.ConnectionManager);
                        configurationView.DataContext = ipViewModel;
                        ipViewModel.CloseButtonHandler += configurationView.Close;
                        break;

                    case ConfigurationPoolType.MacPool:
                        var macViewModel = new MacPoolViewModel(pool, new ObservableCollection<string>(
                            this.ConfigurationPools.Where(i => ConfigurationPoolType.MacPool == i.PoolType).Select(x => x.Name)),
                            ExecutionContextData.Instance.ConnectionManager);
                        configurationView.DataContext = macViewModel;
                        macViewModel.CloseButtonHandler += configurationView.Close;
                        break;

                    case ConfigurationPoolType.WwnnPool:
                        var wwnnViewModel = new WwnWwpViewModel(pool, new ObservableCollection<string>(
                            this.ConfigurationPools.Where(i => ConfigurationPoolType.WwnnPool == i.PoolType).Select(x => x.Name)),
                            ExecutionContextData.Instance.ConnectionManager);
                        configurationView.DataContext = wwnnViewModel;
                        wwnnViewModel.CloseButtonHandler += configurationView.Close;
                        break;
                    case ConfigurationPoolType.WwpnPool:
                        var wwpnViewModel = new WwnWwpViewModel(pool, new ObservableCollection<string>(
                            this.ConfigurationPools.Where(i => ConfigurationPoolType.WwpnPool == i.PoolType).Select(x => x.Name)),
                            ExecutionContextData.Instance.ConnectionManager);
                        configurationView.DataContext = wwpnViewModel;
                        wwpnViewModel.CloseButtonHandler += configurationView.Close;
                        break;
                }
            }
            // Blocks until the editor closes. Afterwards a null or empty PoolData removes the pool
            // from the list only, not from the backend, and this applies to existing pools as well
            // as new ones.
            configurationView.ShowDialog();
            if (string.IsNullOrEmpty(pool.PoolData))
            {
                this.ConfigurationPools.Remove(pool);
            }
        }
        /// <summary>
        /// Does nothing when no row is selected; otherwise it edits SelectedPool in place through
        /// the shared editor path.
        /// </summary>
        void EditConfigurationPool()
        {
            if (SelectedPoolIndex >= 0)
            {
                LaunchConfigurationEditor(SelectedPool);
            }
        }
    }
}
