/*
 * A selectable task category, with a display name, icon URI and status, that tells bindings when
 * its selection changes and, once selected, passes itself to the handler it was given so the shown
 * tasks can be filtered.
 */
using System;
using Calranex.Integration.Common;
using Microsoft.Win32;
using Calranex.Integration.Types;

namespace Calranex.Integration.TaskManager.Model
{
    public class TaskCategory : NotifyPropertyChanged
    {
        public delegate void ShowTasksHandlerDelegate(object taskType);
        public ShowTasksHandlerDelegate ShowTasksHandler;

        public string Name { get; set; }
        public Uri Uri { get; set; }
        private bool _isSelected = false;
        public TaskStatus TaskType;

        /// <summary>
        /// Gets a bool value indicating whether the category is selected or not
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");

                // Only selecting calls the handler; clearing the selection just notifies.
                if (value)
                {
                    ShowTasksHandler(this);
                }
            }
        }

    }
}
